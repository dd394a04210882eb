/*
 * Observable list of prohibition rows that keeps every row, and an optional template dictionary,
 * sharing the same keys. AddKey, RemoveKey and ChangeKey apply each edit to the template and then
 * to every current row. Key queries answer from the template, or from the first row when there is
 * no template. DictionaryValueChanged handlers are attached to the rows present when subscribing
 * and are also stored, so rows added later receive them in OnCollectionChanged.
 */
using BRASATEC.Desktop.Wpf.Application;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Dynamic;
using System.Linq;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    class ProhibitionRowItemCollection : ObservableCollection<ProhibitionRowItem>
    {
        public ProhibitionRowItemCollection(ProhibitionRowItem template = null)
            : base()
        {
            if (template != null)
            {
                this.ItemTemplate = template;
            }
            return;
        }
        /// <summary>
        /// Without an explicit template, the first row's EmptyCopy becomes the template, so the key
        /// set outlives the rows.
        /// </summary>
        public ProhibitionRowItemCollection(IEnumerable<ProhibitionRowItem> collection, ProhibitionRowItem template = null)
            : base(collection)
        {
            if (template != null)
            {
                this.ItemTemplate = template;
            }
            else if (collection != null && collection.Any())
            {
                this.ItemTemplate = collection.First().EmptyCopy();
            }
            return;
        }

        /// <summary>
        /// Typed as the base dictionary, so the template may be any BindableDynamicDictionary, not
        /// only a row.
        /// </summary>
        public BindableDynamicDictionary ItemTemplate { get; set; }

        public IEnumerable<string> GetDynamicMemberNames()
        {
            if (this.ItemTemplate != null)
            {
                return this.ItemTemplate.GetDynamicMemberNames();
            }
            else if (this.FirstOrDefault() != null)
            {
                return this.First().GetDynamicMemberNames();
            }
            // Returns null, not an empty sequence, when there is neither a template nor any row.
            return null;
        }

        public bool ContainsKey(string key)
        {
            if (this.ItemTemplate != null)
            {
                return ItemTemplate.ContainsKey(key);
            }
            else
            {
                // With no template and no rows, every key is reported absent.
                return this.FirstOrDefault() != null && this.First().ContainsKey(key);
            }
        }

        public void AddKey(string key, object defaultvalue = null)
        {
            if (this.ItemTemplate != null)
            {
                // The template and every existing row receive the same default value.
                this.ItemTemplate[key] = defaultvalue;
            }
            foreach (var item in this.Items)
            {
                item[key] = defaultvalue;
            }
            return;
        }

        public void RemoveKey(string key)
        {
            if (this.ItemTemplate != null)
            {
                this.ItemTemplate.RemoveKey(key);
            }
            foreach (var item in this.Items)
            {
                item.RemoveKey(key);
            }
            return;
        }

        public void ChangeKey(string oldkey, string newkey)
        {
            if (this.ItemTemplate != null)
            {
                this.ItemTemplate.ChangeKey(oldkey, newkey);
            }
            foreach (var item in this.Items)
            {
                item.ChangeKey(oldkey, newkey);
            }
            return;
        }

        private event DictionaryValueChangedEventHandler valuechanged;
        public event DictionaryValueChangedEventHandler DictionaryValueChanged
        {
            add
            {
                // A repeated handler is stored only once, but it is still attached again to each
                // current row.
                if (this.valuechanged == null || !valuechanged.GetInvocationList().Contains(value))
                {
                    this.valuechanged += value;
                }
                foreach (var item in this.Items)
                {
                    item.ValueChanged += value;
                }
            }
            remove
            {
                // Removal detaches the handler from the stored list and from every current row.
                this.valuechanged -= value;
                foreach (var item in this.Items)
                {
                    item.ValueChanged -= value;
                }
            }
        }
        /// <summary>
        /// Only Add is handled: rows added here get the current handlers attached, and removed or
        /// replaced rows are never unhooked.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Rows enter through Add; removed or replaced rows keep any handlers already
                // attached to them.
                foreach (ProhibitionRowItem item in e.NewItems.Cast<ProhibitionRowItem>())
                {
                    if (this.valuechanged != null)
                    {
                        // The combined stored delegate is attached, so each new row calls every
                        // handler subscribed so far.
                        item.ValueChanged += this.valuechanged;
                    }
                }
            }
            base.OnCollectionChanged(e);
            return;
        }

        private void OnValueChanged(object sender, DictionaryValueChangedEventArgs e)
        {
            this.valuechanged?.Invoke(sender, e);
        }
    }
}
