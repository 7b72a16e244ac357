<%@ Page Language="C#" Inherits="Users_StudentInputAll, Part003" %>
<html><head><meta charset="utf-8"/><title></title>
<script>if (!document.frames) document.frames = window.frames;</script>
</head>
<body>
<%= PgTxt %>
</body></html>
