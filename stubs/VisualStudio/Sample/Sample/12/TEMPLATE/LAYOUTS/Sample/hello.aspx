<%@ Page Language="C#" %>
<html><body>Hello from the sample solution</body></html>
