/*
 * OJ sample type for the new C++ IDE, adding nothing to CppOjSample.
 */
namespace Scripts.Hotfix
{
    public class CppNewOjSample : CppOjSample
    {
    }
}
