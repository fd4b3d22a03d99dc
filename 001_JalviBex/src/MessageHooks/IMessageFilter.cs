/*
 * Contract for filtering Windows CE form messages, which are passed by reference.
 */
namespace MessageHooks {
    public interface IMessageFilter {
        bool ProcessMessage(ref Microsoft.WindowsCE.Forms.Message message);
    }
}
