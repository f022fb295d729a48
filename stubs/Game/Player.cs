// Stand-in for the game's player classes (global namespace, as the game names them): a player is a
// GameObject with Player and PlayerVisual; the visual builds its race model in its first frame, and
// the player is in game once the model exists. The race model's bones are DynamicBone components,
// and its animation puts them back to their rest pose every frame before LateUpdate.
using System.Collections.Generic;
using UnityEngine;

public enum GameCondition
{
    _loading,
    _inGame
}

public class Player : MonoBehaviour
{
    public static Player _mainPlayer;

    public string _nickname;
    public string _steamID;
    public GameCondition _currentGameCondition;
    public bool _inChat;
    public PlayerVisual _pVisual;

    public string Network_nickname => _nickname;
    public string Network_steamID => _steamID;
    public GameCondition Network_currentGameCondition => _currentGameCondition;

    private void Update()
    {
        if (_pVisual._raceModelObject != null)
        {
            _currentGameCondition = GameCondition._inGame;
        }
    }
}

public class PlayerVisual : MonoBehaviour
{
    public Player _player;
    public GameObject _raceModelObject;
    public PlayerRaceModel _playerRaceModel;
    internal bool hasTail;

    private void Start()
    {
        _player = gameObject.GetComponent<Player>();
    }

    private void Update()
    {
        if (_raceModelObject == null)
        {
            _raceModelObject = new GameObject("raceModel");
            _raceModelObject.transform.SetParent(transform);
            _playerRaceModel = _raceModelObject.AddComponent<PlayerRaceModel>();
            _playerRaceModel.Build(hasTail);
        }
    }
}

public class PlayerRaceModel : MonoBehaviour
{
    public DynamicBone[] _boobDynamicBones;
    public DynamicBone[] _assDynamicBones;
    public DynamicBone[] _bellyDynamicBone;
    public SkinnedMeshRenderer[] _tailDisplays;
    public int SetTailIndex;

    private readonly List<(Transform bone, Vector3 position, Vector3 scale)> restPose =
        new List<(Transform bone, Vector3 position, Vector3 scale)>();

    internal void Build(bool hasTail)
    {
        _boobDynamicBones = new[] { Bone("boob.L", new Vector3(0.06f, 1.32f, 0.1f)), Bone("boob.R", new Vector3(-0.06f, 1.32f, 0.1f)) };
        _assDynamicBones = new[] { Bone("butt.L", new Vector3(0.08f, 0.92f, -0.1f)), Bone("butt.R", new Vector3(-0.08f, 0.92f, -0.1f)) };
        _bellyDynamicBone = new[] { Bone("belly", new Vector3(0f, 1.08f, 0.09f)) };
        SkinnedMeshRenderer tail = new GameObject("tail").AddComponent<SkinnedMeshRenderer>();
        tail.transform.SetParent(transform);
        tail.rootBone = hasTail ? Root("tail.root", new Vector3(0f, 0.95f, -0.12f), new Vector3(0.9f, 0.9f, 0.9f)) : null;
        _tailDisplays = new[] { tail };
        SetTailIndex = 0;
    }

    private DynamicBone Bone(string name, Vector3 position)
    {
        DynamicBone bone = gameObject.AddComponent<DynamicBone>();
        bone.m_Root = Root(name, position, Vector3.one);
        return bone;
    }

    private Transform Root(string name, Vector3 position, Vector3 scale)
    {
        Transform root = new GameObject(name).transform;
        root.SetParent(transform);
        root.localPosition = position;
        root.localScale = scale;
        restPose.Add((root, position, scale));
        return root;
    }

    private void Update()
    {
        foreach ((Transform bone, Vector3 position, Vector3 scale) in restPose)
        {
            bone.localPosition = position;
            bone.localScale = scale;
        }
    }
}

/// <summary>
/// This stub has no body, so its bones never move. The real DynamicBone component simulates its
/// chain from m_Root every frame.
/// </summary>
public class DynamicBone : MonoBehaviour
{
    public Transform m_Root;
    public bool m_DistantDisable;
    public bool m_DisableByCameraFunc;
}
