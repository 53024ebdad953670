using System.Collections.Generic;

namespace Engine
{
    /// <summary>
    /// A table that comes in variants, one per experiment variant: SetVariant picks the current one
    /// (an unknown variant keeps the first).
    /// </summary>
    public class ConfigVariants<T> where T : class
    {
        public List<T> Variants { get; set; } = new List<T>();
        public int Variant { get; set; }

        public T Current
        {
            get
            {
                if (Variants == null || Variants.Count == 0)
                {
                    return null;
                }
                return Variants[Variant >= 0 && Variant < Variants.Count ? Variant : 0];
            }
        }

        public void SetVariant(int variant)
        {
            Variant = variant;
        }
    }
}
