// ConfigRecords.cs imports Lormerio.Products. It is declared here, in the program, and not in the
// library: there it would hide the class Lormerio.Windows.Forms.Products from library code in the
// Lormerio namespaces that write Products.GetFirmwareType(..).
namespace Lormerio.Products
{
}
