// Stand-in for the Livet MVVM library, written for this project from its callers.
using System;

namespace Livet.Messaging
{
    /// <summary>
    /// The channel from a view model to its views. The view models here only hand one messenger
    /// on to the documents they create, so it carries no messages of its own.
    /// </summary>
    public class InteractionMessenger
    {
    }
}
