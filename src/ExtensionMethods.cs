/*
 * Makes a Unity AsyncOperation awaitable by completing a task with a null result from the
 * operation's completed event.
 */
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

public static class ExtensionMethods
{
    public static TaskAwaiter GetAwaiter(this AsyncOperation asyncOp)
    {
        var tcs = new TaskCompletionSource<object>();
        asyncOp.completed += obj => tcs.SetResult(null);
        return ((Task)tcs.Task).GetAwaiter();
    }
}
