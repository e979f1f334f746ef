// Stand-in for the JsonFx.Json namespace of the JsonFx library, which no registry here serves. The
// tuning files import it and use none of its types (they are read with Newtonsoft.Json), so the
// namespace alone is declared.
namespace JsonFx.Json
{
}
