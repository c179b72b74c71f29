using System.Collections.Concurrent;
using System.Threading;

namespace IceSkater {

    // Runs what is posted to it, such as the rest of InitPathFinding after its await, on the game's thread: once an Update.
    public class GameThreadContext : SynchronizationContext {
        private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> _posted = new();

        public override void Post(SendOrPostCallback callback, object state) => _posted.Enqueue((callback, state));

        public void Run() {
            // The loop drains until the queue is empty, so a callback posted by another run here
            // also runs in this call.
            while (_posted.TryDequeue(out var post))
                post.callback(post.state);
        }
    }
}
