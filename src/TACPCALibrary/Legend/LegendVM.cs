/*
 * Builds a legend's items from a legend generator, asking the subclass's MakeItem for one item per
 * group with the group's position as its index.
 */
using System.Collections.Generic;
using TACResources.ViewModels;

namespace TACPCALibrary.Legend
{
    /// <summary>What a legend shows: its title and one item per group of the legend generator.</summary>
    public abstract class LegendVM<TItem> : DisposableVM
    {
        #region Properties

        public string Title { get; private set; }

        public List<TItem> Items { get; private set; } = new List<TItem>();

        #endregion

        #region Methods

        public void SetData(string title, ILegendGenerator generator)
        {
            // A fresh list is swapped in rather than edited, so bindings see a new Items
            // reference; a null generator leaves the legend empty.
            List<TItem> items = new List<TItem>();
            if (generator != null)
            {
                for (int i = 0; i < generator.Groups.Count; ++i)
                {
                    items.Add(this.MakeItem(generator.Groups[i].Name, i));
                }
            }
            this.Title = title;
            this.Items = items;
            this.OnPropertyChanged("Title", "Items");
        }

        protected abstract TItem MakeItem(string name, int groupIndex);

        #endregion
    }
}
