<%@ Page Language="C#" Inherits="SchoolSelect, Part005" %>
<html><head><meta charset="utf-8"/><title>选择学校</title></head>
<body>
<div><%= PathStr %></div>
<%= PgTxt %>
</body></html>
