<%@ Page Language="C#" Inherits="BookInputall, Part008" %>
<html><head><meta charset="utf-8"/><title>批量导入</title>
<script>if (!document.frames) document.frames = window.frames;</script>
</head>
<body>
<%= PgTxt %>
</body></html>
