/*
 * Holds update fragments and selects those of one channel.
 */
using System.Collections.Generic;
using System.Linq;

namespace Update
{
    public class UpdateInformation
    {
        public List<UpdateFragment> UpdateFragments { get; set; } = new List<UpdateFragment>();

        public List<UpdateFragment> GetFragments(string channel)
        {
            // The channel match is exact and case-sensitive; OrderBy puts null dates before all
            // dated ones and keeps input order among equal dates.
            return UpdateFragments.FindAll(fr => fr.Channel == channel).OrderBy(fr => fr.Date).ToList();
        }
    }
}
