<%@ Page Language="C#" Inherits="AppointBooks, Part002" %>
<html><head><meta charset="utf-8"/><title>我的预约</title></head>
<body>
<%= PgTxt %>
</body></html>
