// Replacement for the maker's types library: an electric current.
namespace Rendario.Types
{
    public class Ampere
    {
        public Ampere(double value, AmpereUnit unit)
        {
            RawValue = value;
        }

        /// <summary>The current in amperes.</summary>
        public double RawValue { get; set; }
    }
}
