<%@ Page Language="C#" Inherits="Admin_InputCheck, Part008" %>
<html><head><meta charset="utf-8"/></head>
<body>
<%= PgTxt %>
</body></html>
