using System.Text;

namespace TORDALOR.Gateway.DataAnnotations
{
    /// <summary>
    /// Lets a model append its own parameters to a StringBuilder being assembled.
    /// </summary>
    public interface ICustomMapper
    {
        void Map(StringBuilder stringBuilder);
    }
}
