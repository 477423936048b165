// Small replacement for the TriLib model importer asset (not here): it loads glTF and GLB by
// handing on to SharpGLTF; any other format ends in onError.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using TriLibCore.Interfaces;
using UnityEngine;
using Gltf = SharpGLTF.Schema2;
using N = System.Numerics;

namespace TriLibCore.General
{
    public enum AlphaMaterialMode { None }
}

namespace TriLibCore.Interfaces
{
    public interface IRootModel { }
}

namespace TriLibCore
{
    public class AssetLoaderOptions
    {
        public bool UseUnityNativeNormalCalculator;
        public General.AlphaMaterialMode AlphaMaterialMode;
    }

    public class AssetLoaderContext
    {
        public GameObject RootGameObject;
        public string Filename;
        // Left null: the glTF's own data is not handed on.
        public IRootModel RootModel;
    }

    public interface IContextualizedError
    {
        Exception GetInnerException();
    }

    public static class AssetLoader
    {
        private class LoadError : IContextualizedError
        {
            private readonly Exception exception;
            public LoadError(Exception exception) { this.exception = exception; }
            public Exception GetInnerException() => exception;
        }

        public static AssetLoaderOptions CreateDefaultLoaderOptions(bool generateAssets = false, bool supressWarning = false) => new AssetLoaderOptions();

        // The work runs at the next frame in the calling window, after this call has returned.
        public static void LoadModelFromFile(string path, Action<AssetLoaderContext> onLoad = null,
            Action<AssetLoaderContext> onMaterialsLoad = null, Action<AssetLoaderContext, float> onProgress = null,
            Action<IContextualizedError> onError = null, GameObject wrapperGameObject = null,
            AssetLoaderOptions assetLoaderOptions = null, object customContextData = null, bool haltTask = false,
            Action<AssetLoaderContext> onPreLoad = null, bool isZipFile = false)
        {
            SynchronizationContext.Current.Post(_ =>
            {
                Gltf.ModelRoot model;
                try
                {
                    string extension = Path.GetExtension(path).ToLowerInvariant();
                    if (extension != ".gltf" && extension != ".glb")
                    {
                        throw new NotSupportedException($"{extension} files are not supported here, only .gltf and .glb");
                    }
                    model = Gltf.ModelRoot.Load(path);
                }
                catch (Exception e)
                {
                    onError?.Invoke(new LoadError(e));
                    return;
                }

                var context = new AssetLoaderContext { Filename = path };
                // Progress is reported once, at 1, after parsing; TriLib reports progress in steps
                // while it loads.
                onProgress?.Invoke(context, 1f);
                // A file with no scene holds no model: the root stays null, as the callers expect.
                if (model.DefaultScene != null)
                {
                    context.RootGameObject = new GameObject(Path.GetFileNameWithoutExtension(path));
                    foreach (Gltf.Node node in model.DefaultScene.VisualChildren) AddNode(node, context.RootGameObject.transform);
                }
                if (model.DefaultScene != null && model.LogicalAnimations.Count > 0)
                {
                    Animation animation = context.RootGameObject.AddComponent<Animation>();
                    foreach (Gltf.Animation gltfAnimation in model.LogicalAnimations)
                    {
                        // The clips get only a name and a length, with no curves, so playing one
                        // moves nothing; TriLib imports the animation curves.
                        var clip = new AnimationClip { name = gltfAnimation.Name ?? "animation " + gltfAnimation.LogicalIndex, length = gltfAnimation.Duration };
                        animation.AddClip(clip, clip.name);
                        animation.clip ??= clip;
                    }
                }
                onLoad?.Invoke(context);
                onMaterialsLoad?.Invoke(context);
            }, null);
        }

        private static void AddNode(Gltf.Node node, Transform parent)
        {
            var gameObject = new GameObject(node.Name ?? "node");
            gameObject.transform.parent = parent;
            N.Matrix4x4.Decompose(node.LocalMatrix, out N.Vector3 scale, out N.Quaternion rotation, out N.Vector3 position);
            (gameObject.transform.localScale, gameObject.transform.localRotation, gameObject.transform.localPosition) = (scale, rotation, position);
            if (node.Mesh != null)
            {
                // Only vertex positions are copied, with no triangles, renderer or materials, so
                // nothing is drawn; TriLib builds renderers and materials for each mesh.
                gameObject.AddComponent<MeshFilter>().mesh = new Mesh
                {
                    vertices = node.Mesh.Primitives.SelectMany(p => p.GetVertexAccessor("POSITION").AsVector3Array()).Select(v => (Vector3)v).ToArray()
                };
            }
            foreach (Gltf.Node child in node.VisualChildren) AddNode(child, gameObject.transform);
        }
    }
}

namespace TriLibCore.Extensions
{
    public static class GameObjectExtensions
    {
        // The world bounds of every mesh below the object.
        public static Bounds CalculateBounds(this GameObject gameObject, bool localBounds)
        {
            N.Vector3[] points = gameObject.GetComponentsInChildren<MeshFilter>()
                .SelectMany(m => m.mesh.vertices.Select(v => (N.Vector3)m.transform.TransformPoint(v))).ToArray();
            if (points.Length == 0) return new Bounds();
            N.Vector3 min = points.Aggregate(N.Vector3.Min), max = points.Aggregate(N.Vector3.Max);
            return new Bounds((min + max) / 2, max - min);
        }
    }
}
