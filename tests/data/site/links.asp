<%@ Language=VBScript %>
<!-- #include file="inc/nav.inc" -->
<p><a href="A.ASP">A</a> <a href="B.ASP">B</a></p>
