<%@ Page Language="C#" Inherits="Admin_BookOutInLX, Part004" %>
<html><head><meta charset="utf-8"/><title>脱机借还</title>
<script>if (!document.frames) document.frames = window.frames;</script>
</head>
<body>
<%= PgTxt %>
</body></html>
