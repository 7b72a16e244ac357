<%@ Page Language="C#" Inherits="BookOutIn_1, Part004" %>
<html><head><meta charset="utf-8"/></head>
<body>
<%= PgTxt %>
</body></html>
