/*
 * Thumbnails are rendered in a SubViewport with its own 3D world and cached as Images by id.
 * GetOrGenerateThumbnail returns a blank Image at once and queues three steps. The first clears
 * the spawn point and spawns the model, the second copies the viewport texture into that same
 * Image and calls the callback, and the third is empty. _Process runs one queued action per frame,
 * so the scene is set up and captured on separate frames.
 */
using BirdGame.Core;
using Godot;
using WelteVikGodot.Core;
using System;
using System.Collections.Generic;

namespace BirdGame.Core;

public partial class ThumbnailGenerator : DummyWorldStateOwner {
    private readonly CachedNode<Node3D> _spawnPoint = new("SubViewport/3D/Spawn");
    private readonly CachedNode<SubViewport> _subViewport = new("SubViewport");
    private Node3D SpawnPoint => _spawnPoint.Get(this);
    private SubViewport SubViewport => _subViewport.Get(this);
    private Vector3 _swivelStartingRotation;
    private readonly CachedNode<Node3D> _swivel = new("SubViewport/3D/Swivel");

    public override void _Ready() {
        SubViewport.OwnWorld3D = true;
        // Stored so each generation can reset the swivel before CreateFunction adjusts it through
        // SetSwivelRotationDegrees.
        _swivelStartingRotation = _swivel.Get(this).Rotation;
    }

    public override void _ExitTree() {
        _workQueue.Clear();
        _cache.Clear();
    }

    public override void _Process(double delta) {
        if (_workQueue.Count > 0) {
            // Only one action per frame, even if many are queued.
            _workQueue.Dequeue().Invoke();
        }
    }

    public void RegenerateThumbnail(ThumbnailInfo thumbnailInfo) {
        // Removing the entry forces new capture steps; an Image returned earlier for this id is a
        // separate object and is not updated.
        _cache.Remove(thumbnailInfo.Id);
        GetOrGenerateThumbnail(thumbnailInfo);
    }

    private void SetSwivelRotationDegrees(Vector3 eulerAngleDegrees) {
        _swivel.Get(this).RotationDegrees = eulerAngleDegrees;
    }

    private readonly Dictionary<string, Image> _cache = new();
    private readonly Queue<Action> _workQueue = new();
    public Image GetOrGenerateThumbnail(ThumbnailInfo thumbnailInfo, Action<Image> onImageFinished = null) {
        if (_cache.TryGetValue(thumbnailInfo.Id, out var cachedImage)) {
            // An empty cached Image means its capture step is still queued; because the queue is
            // first-in first-out, this deferred callback runs after that capture fills the Image.
            if (cachedImage.IsEmpty()) {
                _workQueue.Enqueue(() => {
                    onImageFinished?.Invoke(cachedImage);
                });
            }
            else {
                onImageFinished?.Invoke(cachedImage);
            }
            return cachedImage;
        }
        var image = new Image();
        // Cached before it is filled so repeat requests share this same Image instead of queueing
        // duplicate renders.
        _cache[thumbnailInfo.Id] = image;
        _workQueue.Enqueue(() => {
            LocalClient.Print("THMB: Clearing thumbnail scene and spawning " + thumbnailInfo.Id);
            foreach (var child in SpawnPoint.GetChildren(false)) {
                if (child is Node3D visual) {
                    // QueueFree deletes the node only at the end of the frame, so hiding it keeps
                    // the old model out of the view immediately.
                    visual.Visible = false;
                    child.QueueFree();
                }
            }
            _swivel.Get(this).Rotation = _swivelStartingRotation;
            var go = thumbnailInfo.CreateFunction(SetSwivelRotationDegrees);
            SpawnPoint.AddChild(go);
        });
        _workQueue.Enqueue(() => {
            image.CopyFrom(SubViewport.GetTexture().GetImage());
            onImageFinished?.Invoke(image);
        });
        // This empty action spends one more frame before the next queued request begins.
        _workQueue.Enqueue(() => { });
        return image;
    }

    public void ClearThumbnailCache() {
        LocalClient.Print("Cleared thumbnail cache (may need to disconnect and reconnect to regen)");
        _cache.Clear();
    }
}
