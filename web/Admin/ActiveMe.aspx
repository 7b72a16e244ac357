<%@ Page Language="C#" Inherits="Admin_ActiveMe, Part004" %>
<html><head><meta charset="utf-8"/><title>获取授权</title></head>
<body>
<%= PgTxt %>
</body></html>
