<%@ Page Language="C#" Inherits="Admin_SchCount, Part004" %>
<html><head><meta charset="utf-8"/><title>图书室单项目统计</title>
<script>
// the date picker the form's fields call: the browser's own
var c = { showMoreDay: false, show: function (el) { el.type = 'date'; } };
function hidetime() { document.getElementById('seletime').style.display = 'none'; }
function showtime() { document.getElementById('seletime').style.display = ''; }
window.onload = function () { var z = document.querySelector('input[name=Stime][value=Zdy]'); if (z && !z.checked) hidetime(); };
</script></head>
<body>
<%= PgTxt %>
</body></html>
