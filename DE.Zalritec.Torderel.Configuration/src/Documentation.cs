/*
 * Property attribute with a description text, a text of possible values, and a flag for whether
 * the property appears in generated documentation.
 */
using System;

namespace DE.Zalritec.Torderel.Configuration
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class Documentation : Attribute
    {
        public Documentation(string description = null, string range = null, bool hideComments = false)
        {
            Text = description;
            PossibleValues = range;
            // hideComments is negated, so a property is included unless the caller passes true.
            IncludeInDocumentation = !hideComments;
        }

        public string Text { get; set; }
        public string PossibleValues { get; set; }
        public bool IncludeInDocumentation { get; set; }
    }
}
