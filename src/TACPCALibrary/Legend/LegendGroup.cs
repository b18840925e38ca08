/*
 * Names one legend group; its place in the generator's Groups list is its group index.
 */
namespace TACPCALibrary.Legend
{
    public class LegendGroup
    {
        #region Constructor

        public LegendGroup(string name)
        {
            this.Name = name;
        }

        #endregion

        #region Properties

        public string Name { get; private set; }

        #endregion
    }
}
