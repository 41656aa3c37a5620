/*
 * Keeps the saved list of recipe entries and the name of the current one, filled from another
 * instance by Copy.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Xml.Serialization;

namespace ZalmeFen.ManagerService
{
    [Export(typeof(IParameter))]
    public class Recipes : ParameterBase
    {
        private List<RecipeItem> _items = new List<RecipeItem>();

        public Recipes()
        {
        }

        public List<RecipeItem> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public string CurrentRecipeName { get; set; }

        public override void Copy(IParameter source)
        {
            var ris = source as Recipes;
            CurrentRecipeName = ris.CurrentRecipeName;
            // Items is cleared first, so a source without items leaves the list empty. Each item
            // kept is a clone.
            Items.Clear();
            if (ris != null && ris.Items != null && ris.Items.Count != 0)
            {
                foreach (var item in ris.Items)
                {
                    Items.Add(item.Clone() as RecipeItem);
                }
            }
        }
    }
}
