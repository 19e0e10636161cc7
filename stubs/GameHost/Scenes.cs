//stand-in for the game's Unity scenes and prefabs, built in code: each object with the components, references and wiring that its scripts read
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
    static LobbyEntry lobbyEntryPrefab;
    static LobbyPlayer lobbyPlayerPrefab;
    static PlayerController playerPrefab;
    static NetworkPlayerController[] networkPlayerPrefabs;
    static SceneBundle level1;

    public static void Register()
    {
        lobbyEntryPrefab = Engine.Asset(LobbyEntryPrefab());
        lobbyPlayerPrefab = Engine.Asset(Obj("LobbyPlayer").AddComponent<LobbyPlayer>());
        lobbyPlayerPrefab.playerName = lobbyPlayerPrefab.gameObject.AddComponent<TextMeshProUGUI>();
        playerPrefab = Engine.Asset(PlayerPrefab());
        networkPlayerPrefabs = new NetworkPlayerController[4];
        for (int i = 0; i < 4; i++) networkPlayerPrefabs[i] = Engine.Asset(NetworkPlayerPrefab("NetworkPlayer" + (i + 1)));
        level1 = ScriptableObject.CreateInstance<SceneBundle>();
        level1.name = "level1";
        level1.Scenes = new[]
        {
            new SceneBundle.SceneItem { loadType = SceneBundle.SceneItem.LoadType.Standard, sceneName = "Level1" },
            new SceneBundle.SceneItem { loadType = SceneBundle.SceneItem.LoadType.Addative, sceneName = "Level1_Props" },
        };
        SceneManager.scenes["MainMenu_1"] = MainMenu;
        SceneManager.scenes["Level1"] = Level1;
        SceneManager.scenes["Level1_Props"] = Level1Props;
        SceneManager.scenes["NetworkTest"] = NetworkTestScene;
    }

    static GameObject Obj(string name, Transform parent = null, Vector3 position = default)
    {
        var g = new GameObject(name);
        g.transform.parent = parent;
        g.transform.localPosition = position;
        return g;
    }

    static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        var t = Obj(name, parent).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    static InputField Field(string name, Transform parent) => Obj(name, parent).AddComponent<InputField>();

    static Button Button(string name, Transform parent, UnityAction onClick)
    {
        var b = Obj(name, parent).AddComponent<Button>();
        b.onClick.AddListener(onClick);
        Text(name + "Text", b.transform, name);
        return b;
    }

    //a [SerializeField] private reference, set as Unity's inspector sets it
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

    static LobbyEntry LobbyEntryPrefab()
    {
        var entry = Obj("LobbyEntry").AddComponent<LobbyEntry>();
        entry.roomNameText = Text("RoomText", entry.transform);
        entry.playerCount = Text("Count", entry.transform);
        Button("Join", entry.transform, entry.JoinRoom);
        return entry;
    }

    static PlayerController PlayerPrefab()
    {
        GameObject g = Obj("Player");
        g.AddComponent<CharacterController>();
        var input = g.AddComponent<PlayerInput>();
        input.actionMaps["Moving"] = new[] { "Move", "CameraMove", "Interact", "Use", "Pause" };
        input.actionMaps["Lockpicking"] = new[] { "CameraMove", "Interact" };
        input.actionMaps["UI"] = new[] { "Unpause" };
        var pc = g.AddComponent<PlayerController>();
        pc.online = true;
        pc.walkSpeed = 1.5f;
        pc.sensitivity = 90;
        pc.cameraVerticalClamp = new Vector2(-60, 60);
        pc.cam = Obj("Camera", g.transform, new Vector3(0, 1.6f)).AddComponent<Camera>();
        pc.torch = Obj("Torch", pc.cam.transform).AddComponent<Light>();
        pc.torch.enabled = false;
        var arms = Obj("Arms", pc.cam.transform).AddComponent<ArmSway>();
        arms.controller = pc;
        arms.pos_Amount = 0.02f;
        arms.pos_MaxAmount = 0.06f;
        arms.pos_SmoothAmount = 6;
        arms.rot_Amount = 4;
        arms.rot_MaxAmount = 5;
        arms.rot_SmoothAmount = 12;
        pc.leftHand = Obj("LeftHand", arms.transform, new Vector3(-0.6f, -0.6f, 0.5f)).transform;
        return pc;
    }

    static NetworkPlayerController NetworkPlayerPrefab(string name)
    {
        GameObject g = Obj(name);
        var animator = g.AddComponent<Animator>();
        Set(g.AddComponent<IKHandler>(), "animator", animator);
        var npc = g.AddComponent<NetworkPlayerController>();
        npc.followSpeed = 5;
        npc.rotationSpeed = 5;
        Set(npc, "animator", animator);
        Set(npc, "headBone", Obj("Head", g.transform, new Vector3(0, 1.6f)).transform);
        Set(npc, "ikHandler", g.GetComponent<IKHandler>());
        return npc;
    }

    static void MainMenu()
    {
        Obj("NetworkManager").AddComponent<NetworkManager>();
        var loading = Obj("LoadingScreen").AddComponent<LoadingScreen>();
        Set(loading, "loadingText", Text("LoadingText", Obj("Loading", loading.transform).transform));

        var lobby = Obj("Lobby").AddComponent<Lobby>();
        lobby.input_roomName = Field("RoomName", lobby.transform);
        lobby.input_playerName = Field("PlayerName", lobby.transform);
        Button("Create", lobby.transform, lobby.CreateRoom);
        Button("Quit", lobby.transform, lobby.QuitGame);
        lobby.lobbyContent = Obj("Rooms", lobby.transform).transform;
        lobby.lobbyEntryPrefab = lobbyEntryPrefab;

        GameObject roomPanel = Obj("LobbyRoom");
        roomPanel.SetActive(false);
        var room = roomPanel.AddComponent<LobbyRoom>();
        room.lobbyRoomName = Text("Title", room.transform);
        room.scrollContent = Obj("Players", room.transform).transform;
        room.startButton = Button("Start", room.transform, room.StartGame);
        Button("Leave", room.transform, room.Exit);
        room.lobbyPlayerPrefab = lobbyPlayerPrefab;
        room.level1 = level1;
        lobby.lobbyRoom = room;
    }

    static void Level1()
    {
        var spawnPoints = new Transform[4];
        for (int i = 0; i < 4; i++) spawnPoints[i] = Obj("SpawnPoint" + i, null, new Vector3(-3 * i, 0)).transform;

        var pauseMenu = Obj("PauseMenu").AddComponent<PauseMenu>();
        Transform panel = Obj("Pause", pauseMenu.transform).transform;
        Set(pauseMenu, "pauseMenu", panel.gameObject);
        Button("MainMenu", panel, pauseMenu.LeaveToMainMenu);
        Button("Desktop", panel, pauseMenu.LeaveToDesktop);

        var setting = Obj("Setting", panel).AddComponent<SettingsSlider>();
        setting.range = new Vector2(0, 10);
        setting.slider = Obj("SettingSlider", setting.transform).AddComponent<Slider>();
        setting.inputField = Field("SettingField", setting.transform);
        setting.slider.onValueChanged.AddListener(value => setting.UpdateSettings_Slider());
        setting.inputField.onEndEdit.AddListener(text => setting.UpdateSettings_InputField());

        var toggle = Obj("Toggle", panel).AddComponent<CustomToggle>();
        toggle.targetText = Text("ToggleText", toggle.transform);
        toggle.targetGraphic = toggle.gameObject.AddComponent<Image>();
        toggle.onText = "On";
        toggle.offText = "Off";
        toggle.onColor = new Color(0, 1, 0);
        toggle.hoverOnColor = new Color(0.5f, 1, 0.5f);
        toggle.offColor = new Color(1, 0, 0);
        toggle.hoverOffColor = new Color(1, 0.5f, 0.5f);

        var gm = Obj("GameManager").AddComponent<GameManager>();
        gm.isOnline = true;
        gm.pauseMenu = pauseMenu;
        Set(gm, "playerControllerPrefab", playerPrefab);
        Set(gm, "networkPlayerPrefabs", networkPlayerPrefabs);
        Set(gm, "spawnPoints", spawnPoints);
    }

    static Interactable Prop(string name, Vector3 position)
    {
        GameObject g = Obj(name, null, position);
        g.AddComponent<BoxCollider>();
        g.AddComponent<MeshRenderer>();
        var interactable = g.AddComponent<Interactable>();
        interactable.OnInteract = new UnityEvent();
        return interactable;
    }

    static void Level1Props()
    {
        Interactable padlockProp = Prop("Padlock", new Vector3(0, 1.6f, 1.5f));
        padlockProp.gameObject.AddComponent<AudioSource>();
        var padlock = padlockProp.gameObject.AddComponent<Padlock>();
        padlock.combination = new[] { 3, 7, 1 };
        padlock.maxValue = 9;
        padlock.step = 5;
        padlock.clickSound = new AudioClip("Click");
        padlock.unlockSound = new AudioClip("Unlock");
        padlock.lockSound = new AudioClip("Lock");
        padlockProp.OnInteract.AddListener(padlock.StartLockpicking);

        Interactable key = Prop("Key", new Vector3(1.5f, 1.6f, 0));
        key.gameObject.AddComponent<Rigidbody>();
        key.OnInteract.AddListener(key.gameObject.AddComponent<Holdable>().PickUp);
    }

    static void NetworkTestScene()
    {
        var test = Obj("NetworkTest").AddComponent<NetworkTest>();
        test.ipInput = Field("Ip", test.transform);
        test.portInput = Field("Port", test.transform);
        test.messageInput = Field("Message", test.transform);
        test.myIpInput = Field("MyIp", test.transform);
        test.myPortInput = Field("MyPort", test.transform);
        test.messageBoard = Text("MessageBoard", test.transform);
        Button("Listen", test.transform, test.StartListening);
        Button("Send", test.transform, test.SendMessage);
    }
}
