<%@ Page Language="C#" Inherits="Admin_qikanin, Part008" %>
<html><head><meta charset="utf-8"/><title></title></head>
<body>
<%= PgTxt %>
</body></html>
