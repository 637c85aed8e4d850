// Stand-in for Il2CppInterop's type lookup: an Il2CppSystem.Type here holds the managed type.
namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Il2CppSystem.Type From(System.Type type) => new(type);
    }
}

namespace Il2CppSystem
{
    public class Type
    {
        internal readonly System.Type Managed;
        internal Type(System.Type managed) => Managed = managed;
    }
}
