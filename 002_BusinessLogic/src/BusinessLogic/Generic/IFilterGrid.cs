/*
 * Declares a contract that builds column filter manifests from a controller.
 */
using System.Collections.Generic;

namespace BusinessLogic.Generic {
    public interface IFilterGrid {

        List<Common.Generic.ColumnFilterManifest> GetColumnFilterManifest(Common.Generic.IBaseController iBaseController);

    }
}
