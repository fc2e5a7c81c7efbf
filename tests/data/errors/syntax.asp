<%
Dim a
a = (1 +
Response.Write a
%>
