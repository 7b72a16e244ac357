<%@ Page Language="C#" Inherits="Users_Default, Part007" %>
<html><head><meta charset="utf-8"/><title>数据中心管理</title></head>
<frameset rows="60,*" frameborder="0">
  <frame name="top" src="Top.aspx" scrolling="no"/>
  <frameset cols="180,*">
    <frame name="left" src="Left.aspx"/>
    <frame name="main" src="Main.aspx"/>
  </frameset>
</frameset>
</html>
