/*
 * Contract for reading a file into a CcFile from a crop rectangle, a file size and a rotation
 * angle.
 */
using CustomersCanvas.Core;
using CustomersCanvas.Core.ProductModel.Items;
using SimplePolygraphy.Code.Model;
using System.Drawing;

namespace SimplePolygraphy.Code.Services
{
    public interface ICcFileReader
    {
        CcFile GetFile(string filePath, Rectangle cropArea, Size fileSize, float angle);
    }
}
