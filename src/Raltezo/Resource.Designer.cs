using _Microsoft.Android.Resource.Designer;

namespace Raltezo
{
    public class Resource : ResourceConstant
    {
        public Resource() { }
    }
}
