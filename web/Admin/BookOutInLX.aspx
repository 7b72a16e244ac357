<%@ Page Language="C#" Inherits="Admin_BookOutInLX, Part004" %>
<html><head><meta charset="utf-8"/><title>脱机借还</title></head>
<body>
<%= PgTxt %>
</body></html>
