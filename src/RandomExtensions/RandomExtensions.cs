using System.Collections.Generic;
using dortelor.tech;

namespace RandomExtensions
{
    public static class RandomExtensions
    {
        /// <summary>
        /// Removes one uniformly chosen item from the list and returns it, so it cannot be taken
        /// again. The list must not be empty.
        /// </summary>
        public static T TakeItem<T>(this IRandom random, List<T> items)
        {
            int index = random.Next(items.Count);
            T item = items[index];
            items.RemoveAt(index);
            return item;
        }
    }
}
