<%@ Page Language="C#" Inherits="_Default, Part008" %>
<html><head><meta charset="utf-8"/><title>图书管理</title></head>
<frameset rows="60,*" frameborder="0">
  <frame name="top" src="Top.aspx" scrolling="no"/>
  <frameset cols="180,*">
    <frame name="left" src="Left.aspx"/>
    <frame name="main" src="Main.aspx"/>
  </frameset>
</frameset>
</html>
