<%@ Page Language="C#" Inherits="SystemLog, Part004" %>
<html><head><meta charset="utf-8"/><title></title></head>
<body>
<%= PgTxt %>
</body></html>
