<%
Dim a
a = 1 + _
%>
