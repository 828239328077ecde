/*
 * Wraps blocker, cell and dig models in data objects. The blocker and cell wrappers convert the
 * model's string lists into Match3 flag values once, in the constructor, and forward name, type
 * and HP straight to the model.
 */
using System;

namespace Quavinix.MatchThreeGame
{
    public class BlockerData
    {
        public BlockerData(BlockerModel model)
        {
            Model = model;
            // This is computed only here, because the property has a private setter assigned
            // nowhere else. Later edits to model.Properties are therefore not reflected.
            Properties = (Match3.BlockerProperties)Match3.BlockerPropertiesConverter.FromStringList(model.Properties);
        }

        #region Properties
        public BlockerModel Model { get; private set; }
        public string Name { get { return Model.Name; } }
        public Match3.BlockerType Type { get { return Model.Type; } }
        public int MaxHp { get { return Model.MaxHP; } }
        public Match3.BlockerProperties Properties { get; private set; }
        #endregion
    }

    public class CellData
    {
        public CellData(CellModel model)
        {
            Model = model;
            Color = (Match3.Color)Match3.ColorConverter.FromStringList(model.Color);
            Properties = (Match3.CellProperties)Match3.CellPropertiesConverter.FromStringList(model.Properties);
        }

        #region Properties
        public CellModel Model { get; private set; }
        public string Name { get { return Model.Name; } }
        public Match3.CellType CellType { get { return Model.Type; } }
        public Match3.Color Color { get; private set; }
        public Match3.CellProperties Properties { get; private set; }
        #endregion

        /// <summary>
        /// Returns true if the two colors share any flag bit. A target combining several colors
        /// matches when the cell holds at least one of them, and Color.None never matches.
        /// </summary>
        public bool HasColor(Match3.Color target)
        {
            return ((Color & target) != Match3.Color.None);
        }

        /// <summary>
        /// This uses the same any-bit test as HasColor, so passing several properties asks whether
        /// at least one is present.
        /// </summary>
        public bool HasProperty(Match3.CellProperties target)
        {
            return ((Properties & target) != Match3.CellProperties.None);
        }
    }

    public class DigData
    {
        public DigData(DigModel model)
        {
            Model = model;
        }

        #region Properties
        public DigModel Model { get; private set; }
        public string Name { get { return Model.Name; } }
        #endregion
    }
}
