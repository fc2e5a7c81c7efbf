<!-- #include file="inc/head.inc" -->
<%
Dim n
n = Twice(4)
Response.Write "n = " & n
%>
