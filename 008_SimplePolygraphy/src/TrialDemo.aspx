<%@ Page Language="C#" Inherits="SimplePolygraphy.TrialDemo" %>
<!DOCTYPE html>
<html>
<head><title>Licence</title></head>
<body>
    <p><%: Message %></p>
</body>
</html>
