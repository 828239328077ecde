/*
 * Holds a widget model and exposes its name for lookup by name.
 */
namespace Quavinix.MatchThreeGame
{
    public class WidgetData
    {
        public WidgetData(WidgetModel model)
        {
            Model          = model;
        }

        public WidgetModel Model        { get; private set; }

        public string Name             { get { return Model.Name; } }
    }
}
