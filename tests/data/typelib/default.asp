<!--METADATA TYPE="TypeLib" FILE="C:\Program Files\Common Files\System\ado\msado15.dll"-->
<% Response.Write "typelib" %>
