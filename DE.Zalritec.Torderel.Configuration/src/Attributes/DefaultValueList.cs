using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DE.Zalritec.Torderel.Configuration.Attributes
{
    /// <summary>
    /// Default of a list setting: a new empty List of the given item type on every read.
    /// </summary>
    public class DefaultValueList : DefaultValue
    {
        private readonly Type itemType;

        public DefaultValueList(Type itemType) : base(null)
        {
            this.itemType = itemType;
        }

        public override object Value => Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
    }

    /// <summary>
    /// Default of a collection setting: a new empty ObservableCollection of the given item type on
    /// every read.
    /// </summary>
    public class DefaultValueObservableCollection : DefaultValue
    {
        private readonly Type itemType;

        public DefaultValueObservableCollection(Type itemType) : base(null)
        {
            this.itemType = itemType;
        }

        public override object Value => Activator.CreateInstance(typeof(ObservableCollection<>).MakeGenericType(itemType));
    }
}
