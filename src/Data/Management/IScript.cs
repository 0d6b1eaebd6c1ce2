/*
 * Contract for a script engine that evaluates text asynchronously and reacts to changes.
 */
using System.Threading.Tasks;

namespace IXRARIX.Data.Management {
    public interface IScript {
        void OnError();
        void Clear();
        Task<string> Evaluate(string text);
        void Quit();
        void OnChange(IChange change);
    }
}
