<%@ Page Language="C#" Inherits="Admin_SchCountMon, Part008" %>
<html><head><meta charset="utf-8"/><title>月统计报表</title>
<script>
function countmon() { document.monform.action = '?act=countmon'; document.monform.submit(); }
function show1() { document.monform.action = '?act=showmore'; document.monform.submit(); }
// the Flash charts are not rebuilt: the tables below them carry the figures
function FusionCharts() { this.setDataXML = function () { }; this.render = function () { }; }
</script></head>
<body>
<%= PgTxt %>
</body></html>
