<%@ Page Language="C#" Inherits="Users_SetPassword, Part003" %>
<html><head><meta charset="utf-8"/><title>修改密码</title></head>
<body>
<p>密码在个人资料中修改：填写新密码和确认密码后保存。<a href="StudentInfo.aspx">个人资料</a></p>
<script>location='StudentInfo.aspx';</script>
</body></html>
