// Stand-in for the Blazor-ApexCharts wrapper: the two calls that ApexChart makes into the apexcharts
// library, which must be loaded before this script.
window.apexChart = {
    render: (element, config) => {
        element.apexChart = new ApexCharts(element, config);
        return element.apexChart.render();
    },
    updateSeries: (element, series, animate) => element.apexChart.updateSeries(series, animate)
};
