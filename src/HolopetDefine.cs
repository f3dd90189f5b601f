/// <summary>
/// Empty item define registered under the HolopetDefine name that HolopetData's itemDefine uses.
/// </summary>
[SingletonSetAttribute( "ItemDefines", "HolopetDefine" )]
public class HolopetDefine: ItemDefine
{
}
