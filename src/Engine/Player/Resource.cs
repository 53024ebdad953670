using System.Collections.Generic;
using System.Linq;

namespace Engine
{
    /// <summary>
    /// A named amount: credits, experience, free spins, tokens, counters and the like.
    /// </summary>
    public class Resource
    {
        public string Name { get; set; }
        public double Count { get; set; }

        public Resource DeepCopy()
        {
            return new Resource { Name = Name, Count = Count };
        }

        public override string ToString()
        {
            return Name + ":" + Count;
        }
    }

    public static class ResourceEx
    {
        /// <summary>
        /// The total of every entry with the given name.
        /// </summary>
        public static double SumResource(this IEnumerable<Resource> resources, string name)
        {
            return resources == null ? 0 : resources.Where(r => r != null && r.Name == name).Sum(r => r.Count);
        }

        public static List<Resource> DeepCopy(this List<Resource> resources)
        {
            return resources.Select(r => r == null ? null : r.DeepCopy()).ToList();
        }
    }
}
