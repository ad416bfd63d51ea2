/*
 * Generic contract that turns a controller into an array of T.
 */
namespace BusinessLogic.Generic {
    public interface ISearch<T> {

       T[] Search(Common.Generic.IBaseController iBaseController);

    }
}
