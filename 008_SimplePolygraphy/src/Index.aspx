<%@ Page Language="C#" Inherits="SimplePolygraphy.Index" %>
<!DOCTYPE html>
<html>
<head><title>SimplePolygraphy</title></head>
<body>
    <h1>SimplePolygraphy</h1>
    <script>var ccToken = "<%: _token %>";</script>
</body>
</html>
