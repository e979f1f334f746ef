// Stand-in for the UnityEngine namespace of the Unity engine, which is not here. CommandApi.cs,
// CommandSystem.cs and HapticPlugin.cs import it and use none of its types, so the namespace alone
// is declared.
namespace UnityEngine
{
}
