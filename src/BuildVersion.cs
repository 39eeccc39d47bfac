using System.Windows.Forms;

/// <summary>
/// 	<para>Stores Major, Minor, and Build version info</para>
/// </summary>
internal static class ProductInfo 
{
	public const string CompanyName="SOLDENIX";
	public const string CompanyFullName = "SOLDENIX inc.";

	public const string ProductName="Spread";
    public const string PlatformName = "for Windows Forms";
    public const string ReleaseYear = "2025";
	public const string SuiteNumber="60";
    public const string BaseYear = "2022";
    const string MinorVersion = "0";   
    public const string MajorVersion = "17";
    /// <summary>
    /// With MajorVersion "17" and MinorVersion "0" this gives "17.0".
    /// </summary>
    public const string ShortVersion = MajorVersion + "." + MinorVersion;
	public const string HtmlHelpRegistryPath = @"Software\Microsoft\Windows\HTML Help";
	public const string HtmlHelpRegistryPathWow64 = @"Software\Wow6432Node\Microsoft\Windows\HTML Help";
	public const string DocsFolder = @"Docs\Windows Forms\";
    /// <summary>
    /// With MajorVersion "17" this gives "\SpreadWin17\Help\".
    /// </summary>
    public const string HelpFolder = @"\SpreadWin" + MajorVersion + @"\Help\";
    public const string FullProductName = "Spread for Windows Forms";
	/// <summary>
	/// FullVersion is declared further down, which is allowed because const references do not
	/// depend on declaration order; the result is "\SpreadWin17\Bin\v17.0.6004.2022".
	/// </summary>
	public const string BinFolder = @"\SpreadWin" + MajorVersion + @"\Bin\v" + FullVersion;
    public const string ProductNameWithVersion = "Spread for Windows Forms " + MajorVersion;
    const string ShortStartYear = "04";
    public const string CopyrightStartYear = "2004";
	public const string HelpFileName = "SpreadWin17.chm";
    public const string FullVersion = "17.0.6004.2022";
	public const string AssemblyVersion = "17.0.6004.2022";
	public const string JapaneseProductName="Spread for Windows Forms " + MajorVersion + ".0J";
	public const string CopyrightNotice = "© SOLDENIX inc. All rights reserved.";
    public const string CopyrightLong = "Copyright © 2004-2025 SOLDENIX inc.";
    public const string RightsNotice = "© SOLDENIX inc. All rights reserved.";

    /// <summary>
    /// The version here is a literal, not built from FullVersion, so changing FullVersion does not
    /// change this path.
    /// </summary>
    public const string InstallDirRegistryPath = @"FarPoint.Win.Spread\"+ "v17.0.6004.2022\\InstallDir";
    const string FrameworkVersion = "4.5";
    public const string DesignerProductName = "Spread Designer for Windows Forms";
}


/// <summary>
/// With default enum numbering, Off is 0 and On is 1.
/// </summary>
enum BinaryOption
{
	Off, 
	On,
}

/// <summary>
/// With default enum numbering, AllChanges is 0, DataOnly is 1 and FormatOnly is 2.
/// </summary>
enum ItemKind
{
	AllChanges, 
	DataOnly,
	FormatOnly,
}
