// Stand-in for the Sage.Business.Security assembly, so this library builds and runs without it.
namespace Sage.Business.Security
{
    public class UserServices
    {
    }
}
