/*
 * Sends messages and asks questions, either yes/no or multiple-choice; the choice comes back as a
 * nullable int.
 */
namespace IXRARIX.Core.Utility
{
    public interface IMessenger
    {
        void BroadcastMessage(string format, params object[] args);
        bool AskQuestion(string format, params object[] args);

        int? AskMultipleChoice(string question, string[] options);
    }
}
