<%@ Page Language="C#" Inherits="Admin_ReadMARCdata, Part006" %>
<html><head><meta charset="utf-8"/><title>MARC导入</title></head>
<body>
<%= PgTxt %>
</body></html>
