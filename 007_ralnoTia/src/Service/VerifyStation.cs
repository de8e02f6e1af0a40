/*
 * Declares a static Verify method whose body does nothing when called.
 */
namespace ralnoTia.Service
{
    public static class VerifyStation
    {
        public static void Verify()
        {
        }
    }

}
