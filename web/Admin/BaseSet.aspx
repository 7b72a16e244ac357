<%@ Page Language="C#" Inherits="Admin_BaseSet, Part004" %>
<html><head><meta charset="utf-8"/><title></title></head>
<body>
<%= PgTxt %>
</body></html>
