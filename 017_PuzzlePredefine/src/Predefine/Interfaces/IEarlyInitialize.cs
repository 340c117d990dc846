/*
 * Declares four read-only string properties that implementers supply as paths.
 */
namespace Predefine.Interfaces
{
    public interface IEarlyInitialize
    {
        string TCoreAppManagerExePath { get; }
        string AppDataPath { get; }
        string AppExeFilePath { get; }
        string TCoreReleasePath { get; }
    }
}
