// Stand-in for Unity's scenes and player loop (UnityEngine is not here). Each window is a scene;
// RunFrame runs one frame of them all on the calling thread.
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine.SceneManagement
{
    public class Scene
    {
        public string name;
        internal readonly List<GameObject> roots = new List<GameObject>();

        internal IEnumerable<GameObject> GameObjects() => roots.ToList().SelectMany(r => r.transform.Tree()).Select(t => t.gameObject);
        internal IEnumerable<Behaviour> Behaviours() => GameObjects().SelectMany(g => g.components.OfType<Behaviour>());
    }

    public static class SceneManager
    {
        private static readonly List<Scene> scenes = new List<Scene>();
        private static readonly PostedWork posted = new PostedWork();
        private static Scene active;

        // A scene of the same name is unloaded first, its behaviours told OnDestroy, so a host can
        // build a window anew.
        public static Scene CreateScene(string name)
        {
            foreach (Scene old in scenes.Where(s => s.name == name).ToList())
            {
                foreach (Behaviour behaviour in old.Behaviours().Where(b => b.awoken)) behaviour.Send("OnDestroy");
                scenes.Remove(old);
            }
            var scene = new Scene { name = name };
            scenes.Add(scene);
            SynchronizationContext.SetSynchronizationContext(posted);
            return scene;
        }

        public static bool SetActiveScene(Scene scene)
        {
            active = scene;
            return true;
        }

        public static Scene GetActiveScene() => active;

        // Posted work first, each with the scene that posted it active; then each scene in turn:
        // Start for behaviours not yet started, then Update.
        public static void RunFrame()
        {
            Scene host = active;
            SynchronizationContext.SetSynchronizationContext(posted);
            foreach ((SendOrPostCallback callback, object state, Scene scene) in posted.Take())
            {
                active = scene;
                try { callback(state); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
            foreach (Scene scene in scenes.ToList())
            {
                active = scene;
                List<Behaviour> running = scene.Behaviours().Where(b => b.enabled && b.gameObject.activeInHierarchy).ToList();
                foreach (Behaviour behaviour in running.Where(b => !b.started))
                {
                    behaviour.started = true;
                    behaviour.Send("Start");
                }
                foreach (Behaviour behaviour in running.Where(b => b.enabled && b.gameObject.activeInHierarchy)) behaviour.Send("Update");
            }
            Input.EndFrame();
            active = host;
        }

        // Runs what is posted (await continuations, the loader's work) at the next frame.
        private class PostedWork : SynchronizationContext
        {
            private readonly List<(SendOrPostCallback, object, Scene)> queue = new List<(SendOrPostCallback, object, Scene)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (queue) queue.Add((d, state, active));
            }

            public List<(SendOrPostCallback, object, Scene)> Take()
            {
                lock (queue)
                {
                    var work = queue.ToList();
                    queue.Clear();
                    return work;
                }
            }
        }
    }
}
