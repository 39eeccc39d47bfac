using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle(ProductInfo.DesignerProductName)]
[assembly: AssemblyProduct(ProductInfo.DesignerProductName)]
[assembly: AssemblyCompany(ProductInfo.CompanyFullName)]
[assembly: AssemblyCopyright(ProductInfo.CopyrightLong)]
[assembly: AssemblyVersion(ProductInfo.AssemblyVersion)]
[assembly: AssemblyFileVersion(ProductInfo.FullVersion)]
[assembly: InternalsVisibleTo("Designer.Tests")]
