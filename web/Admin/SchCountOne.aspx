<%@ Page Language="C#" Inherits="Admin_SchCountOne, Part008" %>
<html><head><meta charset="utf-8"/><title>本单位日报表</title>
<script>
// the date picker the form's field calls: the browser's own
function HS_setDate(el) { el.type = 'date'; }
</script></head>
<body>
<%= PgTxt %>
</body></html>
