<%@ Page Language="C#" Inherits="Admin_SchCountZh, Part004" %>
<html><head><meta charset="utf-8"/><title>图书综合统计</title></head>
<body>
<%= PgTxt %>
</body></html>
