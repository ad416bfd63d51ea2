/*
 * Declares a contract whose single parameterless method returns an untyped object.
 */
namespace BusinessLogic.Generic {
    public interface IMasterData {

        object GetAll();
    }
}
