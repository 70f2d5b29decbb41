/*
 * Holds one shared label collection per boiler region (five Acuo, one Humo) as public static
 * fields of a partial class, declared here without initializers.
 */
using System.Windows.Forms;
using Sollania;

namespace Sollania
{
    public static partial class MimicLabelsConfig
    {
        #region Boiler_Acuo1

        /// <summary>
        /// Each field is global and writable, so readers see whichever collection was last
        /// assigned.
        /// </summary>
        public static LabelCollection Labels_BoilerAcuo1;

        #endregion

        #region Boiler_Acuo2

        public static LabelCollection Labels_BoilerAcuo2;

        #endregion

        #region Boiler_Acuo3

        public static LabelCollection Labels_BoilerAcuo3;

        #endregion

        #region Boiler_Acuo4

        public static LabelCollection Labels_BoilerAcuo4;

        #endregion

        #region Boiler_Acuo5

        public static LabelCollection Labels_BoilerAcuo5;

        #endregion

        #region Boiler_Humo1

        public static LabelCollection Labels_BoilerHumo1;

        #endregion
    }
}
