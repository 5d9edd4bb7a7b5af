/*
 * Keeps the support posts of one coaster track in a list, each tied to a spline point by its
 * pointIndex, and for wooden coasters also owns a separate support builder object. The coaster
 * type must be set once through SetCoasterType before posts can be added, since AddPost returns
 * null while the type is None. Editing code keeps post indexes in step with the spline by calling
 * the shift, insert, remove and remap methods after points change. Wooden-only calls are forwarded
 * to the builder and do nothing for other types or when no builder was loaded.
 */
using Dreamteck.Splines;
using Evrivik.RCTM;
using Evrivik.RCTM.Core.AI;
using Evrivik.RCTM.GeneratedEnums;
using System;
using UnityEngine;

using System.Collections.Generic;

public class CoasterSupportsManager : MonoBehaviour
{

    /// <summary>
    /// Returns the same manager so the call can be chained; the wooden builder is later parented to
    /// this parent, so attaching before SetCoasterType places both under the same object.
    /// </summary>
    public CoasterSupportsManager AttachToParent(GameObject parent)
    {
        transform.parent = parent.transform;
        return this;
    }

    static readonly string WoodenSupportPrefab = "WoodenSupportBuilder";

    WoodenSupportBuilder woodenSupportBuilder;

    protected CoasterTypeEnum coasterType;
    /// <summary>
    /// False only while a wooden builder prefab is being loaded in SetCoasterType; every other path
    /// leaves it true.
    /// </summary>
    public bool isReady = true;

    public CoasterTypeEnum CoasterType
    {
        get { return coasterType; }
    }

    /// <summary>
    /// The type can be set only once: any call after it leaves None is ignored. Only wooden
    /// coasters load a builder.
    /// </summary>
    public void SetCoasterType(CoasterTypeEnum type)
    {
        if (this.coasterType != CoasterTypeEnum.None)
        {
            // it was already defined!
            return;
        }

        this.coasterType = type;


        if (this.coasterType == CoasterTypeEnum.Wooden)
        {
            isReady = false;
            // Resources.Load is synchronous, so isReady is false only until the callback below
            // runs in the same call; if the prefab is missing no builder is made but isReady is
            // still set back to true.
            var supportBuilderPrefab = Resources.Load<GameObject>(CoasterEditor.CoasterResourcesFolder + WoodenSupportPrefab);
            OnCoasterSupportLoaded(null, supportBuilderPrefab);
        }
    }

    private void OnCoasterSupportLoaded(System.Object callbackParameter, GameObject prefab)
    {
        isReady = true;
        if (prefab != null)
        {
            // Instantiate it and parent it
            var supportBuilder = GameObject.Instantiate(prefab);
            // The builder is placed beside the manager, not under it, so destroying the manager
            // does not take it along; OnDestroy removes it explicitly.
            supportBuilder.transform.parent = transform.parent;
            woodenSupportBuilder = supportBuilder.GetComponent<WoodenSupportBuilder>();
        }
    }

    /*
     * Each coaster type has different types of posts
     */
    List<Post> postList = new List<Post>();
    
    public Post AddPost(SplineComputer computer, CoasterTypeEnum coasterType, SplinePoint point, int pointIndex, Post.PostType type = Post.PostType.Center)
    {


        ///some components are being added after the support manager is define.
        ///Workaround to not define it when the transition edit mode is happening
        if (this.coasterType == CoasterTypeEnum.None)
        {
            //this is here because we add the trackpoints before we define the type of coaster
            return null;
        }

        // The post is given this manager's GameObject and the passed coasterType, which may differ
        // from the stored one; InsertPost passes the stored one.
        var post = new Post(computer, coasterType, point, pointIndex, gameObject, type);

        postList.Add(post);


        // Posts where no support may stand are still kept in the list, only deactivated, so
        // indexes and PostCount include them.
        if (!CanPlacePost(point.position))
        {
            post.SetActive(false, coasterType);
        }

        return post;
    }

    public void DestroyAllPosts()
    {
        foreach (var post in postList)
        {
            post.Dispose();
        }
        postList.Clear();
    }

    public void OnDestroy()
    {
        // Every post is disposed, then the builder object is destroyed and its reference cleared
        // so later wooden calls skip it.
        DestroyAllPosts();
        if (woodenSupportBuilder != null)
        {
            GameObject.Destroy(woodenSupportBuilder.gameObject);
            woodenSupportBuilder = null;
        }

    }

    /// <summary>
    /// Returns the first post with that point index, or null when none matches.
    /// </summary>
    public Post FindPostByPointIndex(int index)
    {
        return postList.Find(delegate (Post entry) { return entry.pointIndex == index; });
    }

    public void ShadowsEnabled(bool enabled)
    {
        for (int i = 0, n = postList.Count; i < n; ++i)
        {
            postList[i].ShadowsEnabled(enabled);
        }
    }


    /// <summary>
    /// True only when a world block exists at the position, is marked Blocked and holds no park
    /// entity; any other block, or no block, gives false.
    /// </summary>
    public bool CanPlacePost(Vector3 position)
    {
        var world = ParkManager.currentParkManager.GetWorld();
        var node = world.GetBlockAtPosition(position);

        if (node != null && node.Status == Evrivik.RCTM.Core.AI.Node.NodeStatus.Blocked && node.ParkEntity == null)
            return true;
        else return false;
    }

    public void RemovePostByIndex(int index)
    {
        var post = FindPostByPointIndex(index);
        if (post != null)
        {
            postList.Remove(post);
            post.Dispose();
        }
    }
    public void RemovePost(Post post)
    {
        postList.Remove(post);
        post.Dispose();
    }

    /// <summary>
    /// Collects, from the first editable node on, the connections whose connected point is white,
    /// then hands their point indexes to posts in list order. Example: 5 posts and 3 white
    /// connections give the first 3 posts new indexes and dispose of the last 2; with more
    /// connections than posts the extra connections get no post. Always returns true.
    /// </summary>
    public bool RemapPostIndexes(Dreamteck.Splines.Node[] nodes)
    {
        List<Dreamteck.Splines.Node.Connection> connections = new List<Dreamteck.Splines.Node.Connection>();
        for (int i = CoasterEditor.NonEditableNodesIndex, n = nodes.Length; i < n; ++i)
        {
            var connection = nodes[i].GetConnection();
            if (connection != null && connection.point.color == Color.white)
            {
                connections.Add(connection);
            }
        }

        int newPostAmount = connections.Count;

        List<Post> postToDispose = null;
        for (int i = 0, n = postList.Count; i < n; ++i)
        {
            if (i < newPostAmount)
            {
                postList[i].pointIndex = connections[i].pointIndex;
            }
            else
            {
                // seems like we deleted some post, so there is nothing here
                // lets get rid of it
                if (postToDispose == null)
                {
                    postToDispose = new List<Post>();
                }
                // Collected first and removed afterwards, because removing inside this loop would
                // shift postList while it is being indexed.
                postToDispose.Add(postList[i]);
            }
        }

        if (postToDispose != null)
        {
            for (int i = 0, n = postToDispose.Count; i < n; ++i)
            {
                RemovePost(postToDispose[i]);
            }
        }


        return true;
    }


    /// <summary>
    /// Shifts every post at or after index; example: posts at 3, 4 and 7 with index 4 and places 1
    /// end at 3, 5 and 8.
    /// </summary>
    public void MovePostIndexesFromIndex(int index, int places = 1)
    {
        for (int i = 0, n = postList.Count; i < n; ++i)
        {
            if (postList[i].pointIndex >= index)
            {
                postList[i].pointIndex += places;
            }
        }
    }

    /// <summary>
    /// Unless a special point is being removed, posts at or after index move up by two, then the
    /// new post goes at index, or index + 1 when a special point is moving. Example: posts at 2 and
    /// 5, inserting at 5 leaves 2 and 7 plus a new post at 5.
    /// </summary>
    public Post InsertPost(SplineComputer computer, int index, SplinePoint point,
        bool movingSpecial, bool removingSpecial,
        Post.PostType type = Post.PostType.Center)
    {
        if (!removingSpecial)
        {
            // move all the other posts
            for (int i = 0, n = postList.Count; i < n; ++i)
            {
                if (postList[i].pointIndex >= index)
                {
                    postList[i].pointIndex += 2;
                }
            }
        }

        if (movingSpecial)
        {
            index++;
        }
        return AddPost(computer, coasterType, point, index, type);
    }

    /// <summary>
    /// The next point is looked up with the post's old index before it is lowered; example: a post
    /// at 6 with points[7] of VertebraColor ends at 4, otherwise at 5. With null points every
    /// shifted post drops by one.
    /// </summary>
    public void RemovePostAndReIndex(int index, SplinePoint[] points)
    {
        var post = FindPostByPointIndex(index);
        if (post != null)
        {
            postList.Remove(post);
            post.Dispose();
        }

        for (int i = 0, n = postList.Count; i < n; ++i)
        {
            if (postList[i].pointIndex >= index)
            {
                // decrease it by one point, but if the next thing is a heart, we remove it as well
                bool next_jump = points != null && postList[i].pointIndex + 1 < points.Length && points[postList[i].pointIndex + 1].color == CoasterEditor.VertebraColor;
                postList[i].pointIndex -= next_jump ? 2 : 1;
            }
        }

    }

    public int PostCount
    {
        get { return postList.Count; }
    }

    public int MeshCount
    {
        get
        {
            // Non-wooden types count only active posts, so deactivated ones add no meshes;
            // example: 5 active posts give 20 on an inverted coaster and 15 otherwise. Wooden asks
            // the builder, which must exist at this point.
            if (coasterType != CoasterTypeEnum.Wooden)
            {

                int activePostCount = 0;
                for (int i = 0, n = postList.Count; i < n; ++i)
                {
                    if (postList[i].IsActive)
                        activePostCount++;
                }

                /* 1. For the steel: 3 calls per post (one for the structure and 2 for the supports)*/
                /* 2. For the inverted: 4 calls per post (one for the structure and 3 for the supports)*/
                var multiplierPerPost = (coasterType == CoasterTypeEnum.Inverted ? 4 : 3);
                return activePostCount * multiplierPerPost;
            }
            else
            {
                return woodenSupportBuilder.MeshesCount();
            }
        }
    }

    /// <summary>
    /// Returns the manager's own list rather than a copy, so changes made through it change the
    /// posts the manager tracks.
    /// </summary>
    public List<Post> Posts
    {
        get
        {
            return postList;
        }
    }

    public void SetEditionModeForWoodenCoaster(bool edit)
    {
        if (this.coasterType == CoasterTypeEnum.Wooden )
        {
            if (woodenSupportBuilder != null)

                woodenSupportBuilder.Editing = edit;
        }
    }

    public void SetComputerOnWoodenCoasterBuilder(SplineComputer computer)
    {
        if (this.coasterType == CoasterTypeEnum.Wooden)
        {
            if (woodenSupportBuilder != null)

            {
                woodenSupportBuilder.SetComputer(computer);
            }
        }
    }
    /// <summary>
    /// The callback runs with the given entity whatever the coaster type and whether or not
    /// supports were built.
    /// </summary>
    public void FastGenerateWoodenSupports(Action<ParkEntity> callback = null, ParkEntity entity = null)
    {
        if (this.coasterType == CoasterTypeEnum.Wooden)
        {
            if (woodenSupportBuilder != null)

                woodenSupportBuilder.BuildInitialSupports();
        }
        if( callback != null)
        {
            callback(entity);
        }
    }
    /// <summary>
    /// Null for non-wooden coasters or when no builder was loaded.
    /// </summary>
    public List<GameObject> GetWoodenSupportUnits()
    {
        if (this.coasterType == CoasterTypeEnum.Wooden)
        {
            if (woodenSupportBuilder != null)

                return woodenSupportBuilder.GetWoodenSupportUnits();
        }

        return null;
    }

    public void ForceUpdate()
    {
        if (this.coasterType == CoasterTypeEnum.Wooden)
        {
            if (woodenSupportBuilder != null)

                woodenSupportBuilder.ForceUpdate();
        }
    }

    public void AdjustPosts()
    {
        for (int i = 0, n = postList.Count; i < n; ++i)
        {
            postList[i].AdjustPost();
        }
    }
}
