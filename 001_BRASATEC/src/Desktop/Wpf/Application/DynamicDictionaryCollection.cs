using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace BRASATEC.Desktop.Wpf.Application
{
    /// <summary>
    /// The rows of a grid of BindableDynamicDictionary items that share one set of keys: the item
    /// template holds the keys (and default values) of new rows, and key changes reach every row.
    /// </summary>
    public class DynamicDictionaryCollection : ObservableCollection<BindableDynamicDictionary>
    {
        public DynamicDictionaryCollection(BindableDynamicDictionary template = null)
        {
            if (template != null)
            {
                this.ItemTemplate = template;
            }
        }

        public DynamicDictionaryCollection(IEnumerable<BindableDynamicDictionary> collection, BindableDynamicDictionary template = null) : base(collection)
        {
            if (template != null)
            {
                this.ItemTemplate = template;
            }
            else if (collection != null && collection.Any())
            {
                // Without an explicit template, the first row's empty copy becomes the template
                // for added rows.
                this.ItemTemplate = collection.First().EmptyCopy();
            }
        }

        public BindableDynamicDictionary ItemTemplate { get; set; }

        /// <summary>
        /// Returns null, not an empty list, when there is no template and no rows.
        /// </summary>
        public IEnumerable<string> GetDynamicMemberNames()
        {
            if (this.ItemTemplate != null)
                return this.ItemTemplate.GetDynamicMemberNames();
            else if (this.FirstOrDefault() != null)
                return this.First().GetDynamicMemberNames();
            else
                return null;
        }

        #region Officially Non-Query Members

        /* Included on the DynamicDictionaryCollection class are some methods for querying that have no equivalents on the
         * DynamicDictionary class.  This type of object (derived the Collection<T> class) can have individual DynamicDictionary
         * instances added, removed, and examined for Dictionary queries, but the Dictionary interfaces' actual members don't
         * map well to this object so they are not included.
         */

        public bool ContainsKey(string key)
        {
            if (this.ItemTemplate != null)
            {
                return this.ItemTemplate.ContainsKey(key);
            }
            else if (this.FirstOrDefault() != null)
            {
                return this.First().ContainsKey(key);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The key is added to the template and to every current row, so the grid columns stay the
        /// same for all of them.
        /// </summary>
        public void AddKey(string key, object defaultvalue = null)
        {
            //add it to the template
            if (this.ItemTemplate != null)
            {
                this.ItemTemplate[key] = defaultvalue;
            }

            //add it to all of the items
            foreach (var item in this.Items)
            {
                item[key] = defaultvalue;
            }
        }

        public void RemoveKey(string key)
        {
            //remove it from the template
            if (this.ItemTemplate != null)
            {
                this.ItemTemplate.RemoveKey(key);
            }

            //remove it from all of the items
            foreach (var item in this.Items)
            {
                item.RemoveKey(key);
            }
        }

        public void ChangeKey(string oldkey, string newkey)
        {
            //change the template key
            if (this.ItemTemplate != null)
            {
                this.ItemTemplate.ChangeKey(oldkey, newkey);
            }

            //change the key on all of the items
            foreach (var item in this.Items)
            {
                item.ChangeKey(oldkey, newkey);
            }
        }
        #endregion

        #region Passthrough Event Handlers

        event DictionaryValueChangedEventHandler valuechanged;
        public event DictionaryValueChangedEventHandler DictionaryValueChanged
        {
            add
            {
                // Make sure we don't try to add the same event handler multiple times.
                //Also, capturing the delegate in a local variable before testing it is necessary to avoid a race condition.
                var tmp = valuechanged;
                // Without this check, the same handler added twice would be called twice on every
                // change.
                if (tmp == null || !tmp.GetInvocationList().Contains(value))
                {
                    valuechanged += value;
                }

                //route any pre-existing rows through the forwarding handler also
                foreach (var item in this.Items)
                {
                    // Rows already present are wired through OnValueChanged exactly once, as rows
                    // added later are, so the handler is called once per change.
                    item.ValueChanged -= OnValueChanged;
                    item.ValueChanged += OnValueChanged;
                }
            }
            remove
            {
                valuechanged -= value;
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Only Add is handled: removed or replaced rows keep their handler, and Reset does
                // not rewire anything.
                foreach (var newitem in e.NewItems.Cast<BindableDynamicDictionary>())
                {
                    newitem.ValueChanged += new DictionaryValueChangedEventHandler(OnValueChanged);
                }
            }

            base.OnCollectionChanged(e);
        }

        void OnValueChanged(object sender, DictionaryValueChangedEventArgs e)
        {
            if (valuechanged != null) valuechanged(sender, e);
        }
        #endregion
    }
}
