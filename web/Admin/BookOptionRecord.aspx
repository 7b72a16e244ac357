<%@ Page Language="C#" Inherits="Admin_BookOptionRecord, Part004" %>
<html><head><meta charset="utf-8"/><title>借还记录</title></head>
<body>
<%= PgTxt %>
</body></html>
