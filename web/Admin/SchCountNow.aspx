<%@ Page Language="C#" Inherits="Admin_SchCountNow, Part008" %>
<html><head><meta charset="utf-8"/><title>图书室现状统计</title></head>
<body>
<%= PgTxt %>
</body></html>
