/*
 * Builds each playable scene in code and plays it from text commands. Scene's constructor destroys
 * whatever objects exist, running frames until none remain, then creates the Manager. Each
 * subclass creates its roots switched off through Root, adds components and sets their fields, and
 * calls Activate last, so every field is set before anything is switched on. DriveScene turns
 * "KEYS SECONDS" into held keys and a number of frames. GarageScene turns words into button
 * clicks. Each Status renders the visible state as one line, and Shown lists the messages on
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// A scene as the engine would load it, built in code: the objects with their components and the
/// values a scene file would set in the inspector. Objects are built inactive and then activated.
/// </summary>
public abstract class Scene {
    /// <summary>
    /// Used both as GameObject.layer and, shifted as 1 &lt;&lt; layer, in the masks for ground
    /// rays, pursuit collisions and wall avoidance; for example, GroundLayer 8 gives mask 256.
    /// </summary>
    public const int GroundLayer = 8, PlayerLayer = 9, PoliceLayer = 10, ThiefLayer = 11, WallLayer = 12;

    /// <summary>
    /// Static so the next scene's constructor can destroy every root this scene made, alongside the
    /// parentless objects it finds in the scene.
    /// </summary>
    private static readonly List<GameObject> _roots = new List<GameObject>();
    /// <summary>
    /// Roots that Activate switches on; a root made with active false stays off until the scene's
    /// own code or a component turns it on.
    /// </summary>
    private readonly List<GameObject> _active = new List<GameObject>();
    /// <summary>
    /// Labels made by Message; Shown prints, in creation order, the texts of those active in the
    /// hierarchy.
    /// </summary>
    protected readonly List<UILabel> messages = new List<UILabel>();

    public Manager manager;

    protected Scene(Manager.GameMode mode) {
        // The previous scene goes, newest object first; what its OnDisable creates goes next.
        do {
            // Union drops objects that are both found and recorded; ToList takes a copy before
            // destroying, since ForEach is a List method.
            Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject).Union(_roots).Reverse().ToList().ForEach(Object.Destroy);
            _roots.Clear();
            // The frame carries out the queued destroys; the loop checks again, so the Manager
            // below is the first object of an empty scene.
            Engine.RunFrame();
        } while (Object.FindObjectsOfType<Transform>().Any());
        // The old Manager is destroyed above, so MySingleton<Manager>.Instance looks again and
        // finds this one.
        manager = Root("Manager").AddComponent<Manager>();
        manager.gameMode = mode;
    }

    /// <summary>
    /// The mode matters only for garage; escape and chase fix their own. Any other name or garage
    /// mode gives null, which Main reports as usage.
    /// </summary>
    public static Scene Load(string name, string mode) {
        switch (name) {
            case "escape": return new EscapeScene();
            case "chase": return new ChaseScene();
            // "escape" becomes "escapeMode", which the case-insensitive parse reads as EscapeMode;
            // the check before it keeps Enum.Parse away from other words.
            case "garage": return mode == "chase" || mode == "escape" || mode == "free" ? new GarageScene((Manager.GameMode) Enum.Parse(typeof(Manager.GameMode), mode + "Mode", true)) : null;
            default: return null;
        }
    }

    public abstract string Status();

    /// <summary>Plays one line of input; returns an error to print, or null.</summary>
    public abstract string Command(string line);

    /// <summary>
    /// Switched off at once, so the components added next are not active until Activate runs; yaw
    /// turns about Y only.
    /// </summary>
    protected GameObject Root(string name, Vector3 position = default(Vector3), float yaw = 0f, bool active = true) {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        _roots.Add(go);
        if (active) {
            _active.Add(go);
        }
        return go;
    }

    protected static GameObject Child(string name, GameObject parent, Vector3 localPosition) {
        GameObject go = new GameObject(name);
        // The parent is set before the local position, so the offset is in the parent's space; the
        // child takes the parent's activity.
        go.transform.parent = parent.transform;
        go.transform.localPosition = localPosition;
        go.transform.localRotation = Quaternion.identity;
        return go;
    }

    /// <summary>
    /// With shown false, the widget's own object is off, so it stays hidden even after its parent
    /// is activated; only labels take text.
    /// </summary>
    protected static T Widget<T>(string name, GameObject parent, string text = "", bool shown = true) where T : UIWidget, new() {
        GameObject go = Child(name, parent, Vector3.zero);
        go.SetActive(shown);
        T widget = go.AddComponent<T>();
        if (widget is UILabel) {
            (widget as UILabel).text = text;
        }
        return widget;
    }

    /// <summary>
    /// Messages start hidden; game code such as GUIGameLogic.ShowArrested switches them on.
    /// </summary>
    protected UILabel Message(string name, GameObject parent, string text) {
        UILabel label = Widget<UILabel>(name, parent, text, false);
        messages.Add(label);
        return label;
    }

    /// <summary>
    /// The last step of each constructor: it switches on the roots in creation order, then runs one
    /// frame so that Start has run before the first Status.
    /// </summary>
    protected void Activate() {
        _active.ForEach(go => go.SetActive(true));
        Engine.RunFrame();
    }

    /// <summary>
    /// A static collider with no Rigidbody, so it stays in place.
    /// </summary>
    protected void Box(string name, Vector3 position, Vector3 size, int layer) {
        GameObject box = Root(name, position);
        box.layer = layer;
        box.AddComponent<BoxCollider>().size = size;
    }

    /// <summary>A car with its pivot on the ground, a 2 x 1 x 4 body and four wheels.</summary>
    protected GameObject Car(string name, Vector3 position, float yaw, int layer, bool police, bool steering = true) {
        GameObject car = Root(name, position, yaw);
        car.layer = layer;
        BoxCollider body = car.AddComponent<BoxCollider>();
        // With height 1 and centre 0.5, the body spans y 0 to 1 above the pivot on the ground.
        body.center = new Vector3(0f, 0.5f, 0f);
        body.size = new Vector3(2f, 1f, 4f);
        car.AddComponent<Rigidbody>().drag = 1f;
        if (steering) {
            SteeringSimulation simulation = car.AddComponent<SteeringSimulation>();
            simulation.centerOfMass = Child("CenterOfMass", car, new Vector3(0f, 0.3f, 0f)).transform;
            simulation.groundRayDistance = 0.6f;
            // 1 << 8 = 256: only the ground layer counts for the ground ray.
            simulation.groundMask = 1 << GroundLayer;
        }
        TireRotateSimulation tires = car.AddComponent<TireRotateSimulation>();
        // Without steering, the NavMeshAgent moves the car, which is how the thief is driven.
        tires.type = steering ? TireRotateSimulation.Type.SteeringSimulation : TireRotateSimulation.Type.NavMeshAgent;
        // Wheels sit at the body's sides (x ±1), 1.5 forward and back within its 4-long body, and
        // 0.4 up.
        tires.tireFL = Child("TireFL", car, new Vector3(-1f, 0.4f, 1.5f)).transform;
        tires.tireFR = Child("TireFR", car, new Vector3(1f, 0.4f, 1.5f)).transform;
        tires.tireRL = Child("TireRL", car, new Vector3(-1f, 0.4f, -1.5f)).transform;
        tires.tireRR = Child("TireRR", car, new Vector3(1f, 0.4f, -1.5f)).transform;
        if (police) {
            car.AddComponent<AudioSource>();
            PoliceLights lights = car.AddComponent<PoliceLights>();
            // Four lights at x −1.5, −0.5, 0.5 and 1.5 above the roof, and two little lights at x
            // −0.5 and 0.5 at the front edge (z 2).
            lights.lights = Enumerable.Range(0, 4).Select(i => Child("Light" + i, car, new Vector3(i - 1.5f, 1.1f, 0f))).ToArray();
            lights.littleLights = Enumerable.Range(0, 2).Select(i => Child("LittleLight" + i, car, new Vector3(i - 0.5f, 0.8f, 2f))).ToArray();
        }
        return car;
    }

    protected string Shown() {
        return "[" + string.Join(",", messages.Where(m => m.gameObject.activeInHierarchy).Select(m => m.text)) + "]";
    }

    /// <summary>
    /// For cars built with police true, which have both PoliceLights and AudioSource; for example,
    /// "1010 siren=off".
    /// </summary>
    protected static string Lights(GameObject car) {
        PoliceLights lights = car.GetComponent<PoliceLights>();
        return string.Concat(lights.lights.Select(l => l.activeSelf ? "1" : "0")) + " siren=" + (car.GetComponent<AudioSource>().isPlaying ? "on" : "off");
    }

    protected static string Place(Transform t) {
        // Only x and z, to one decimal; height is left out.
        return string.Format("({0:F1},{1:F1})", t.position.x, t.position.z);
    }
}

/// <summary>A scene driven with the keys: escape and chase.</summary>
public abstract class DriveScene : Scene {
    /// <summary>
    /// The key names accepted in commands; Drive writes every one of them each time, so any key not
    /// named is released.
    /// </summary>
    private static readonly Dictionary<string, KeyCode> _keys = new Dictionary<string, KeyCode> {
        { "W", KeyCode.W }, { "A", KeyCode.A }, { "S", KeyCode.S }, { "D", KeyCode.D }, { "Space", KeyCode.Space }
    };

    public GameObject player;
    public GUIGameLogic gui;

    protected DriveScene(Manager.GameMode mode, bool policeCar) : base(mode) {
        Box("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(4000f, 1f, 4000f), GroundLayer);
        player = Car("Player", Vector3.zero, 0f, PlayerLayer, policeCar);
        player.AddComponent<SteeringController>();
        GameObject screen = Root("GUI");
        gui = screen.AddComponent<GUIGameLogic>();
        // Manager.gameLogic.car is the player's car that ThiefCollideToPoliceBehaviour and the
        // arrow look up.
        manager.gameLogic = screen.AddComponent<GameLogic>();
        manager.gameLogic.car = player.transform;
        manager.gameLogic.guiLogic = gui;
    }

    /// <summary>Holds the keys (W, A, S, D, Space joined with +, or - for none) for that many
    /// seconds of frames.</summary>
    public override string Command(string line) {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float seconds;
        // "-" means no keys; "W+A 1.5" gives W and A.
        string[] keys = words.Length == 2 && words[0] != "-" ? words[0].Split('+') : new string[0];
        // Rejects a wrong word count, unparsable or negative seconds, and unknown key names; Main
        // set the invariant culture, so "1.5" parses.
        if (words.Length != 2 || !float.TryParse(words[1], out seconds) || seconds < 0f || keys.Any(k => !_keys.ContainsKey(k))) {
            return "unknown command: " + line + " (KEYS SECONDS, KEYS from W A S D Space joined with +, or -)";
        }
        Drive(seconds, keys.Select(k => _keys[k]).ToArray());
        return null;
    }

    public void Drive(float seconds, params KeyCode[] keys) {
        foreach (KeyCode key in _keys.Values) {
            Input.SetKey(key, keys.Contains(key));
        }
        // The frame count is seconds divided by the step, rounded; with a step of 0.02, 1.5 s
        // gives 75 frames.
        for (int frame = 0; frame < Math.Round(seconds / Time.fixedDeltaTime); frame++) {
            Engine.RunFrame();
        }
    }

    protected string PlayerStatus() {
        Rigidbody body = player.rigidbody;
        // controls=off means the controller is disabled or the body is kinematic.
        bool drives = player.GetComponent<SteeringController>().enabled && !body.isKinematic;
        return string.Format("t={0:F2} player={1} v={2:F1}", Time.time, Place(player.transform), body.velocity.magnitude) + (drives ? "" : " controls=off");
    }
}

/// <summary>The player's car among parked police cars.</summary>
public class EscapeScene : DriveScene {
    public PoliceTeamAI team;
    public List<PoliceAI> police = new List<PoliceAI>();

    /// <summary>
    /// The player's car is built without lights or siren here.
    /// </summary>
    public EscapeScene() : base(Manager.GameMode.EscapeMode, false) {
        gui.lbArrested = Message("Arrested", gui.gameObject, "arrested");
        gui.lbEscaped = Message("Escaped", gui.gameObject, "escaped");
        team = Root("PoliceTeam").AddComponent<PoliceTeamAI>();
        // 1 << 9 = 512: only the player's layer counts for the pursuit.
        team.persuitCollisionMask = 1 << PlayerLayer;
        team.guiGameLogic = gui;
        team.texturePoliceStateMark = Widget<UISprite>("PoliceStateMark", gui.gameObject);
        // Three parked police cars ahead along z, at 60, 90 and 140, each facing its own way.
        Police("Police0", new Vector3(10f, 0f, 60f), -90f);
        Police("Police1", new Vector3(-12f, 0f, 90f), 90f);
        Police("Police2", new Vector3(0f, 0f, 140f), 180f);
        Activate();
    }

    private void Police(string name, Vector3 position, float yaw) {
        GameObject car = Car(name, position, yaw, PoliceLayer, true);
        car.AddComponent<SteeringNavAgent>().avoidingLayerMask = 1 << WallLayer;
        PoliceAI ai = car.AddComponent<PoliceAI>();
        ai.policeTeamAI = team;
        // A trigger sphere of radius 12 beside the solid body; being a trigger, it reports
        // overlaps and pushes nothing.
        SphereCollider trigger = car.AddComponent<SphereCollider>();
        trigger.isTrigger = true;
        trigger.radius = 12f;
        police.Add(ai);
    }

    public override string Status() {
        string cars = string.Join(" ", police.Select(p => string.Format("{0}={1} {2} lights={3}", p.name, Place(p.transform), p.GetComponent<SteeringNavAgent>().state, Lights(p.gameObject))));
        Color mark = team.texturePoliceStateMark.color;
        return string.Format("{0} {1} team={2} mark=({3:F2},{4:F2},{5:F2},{6:F2}) gui={7}", PlayerStatus(), cars, team.state, mark.r, mark.g, mark.b, mark.a, Shown());
    }
}

/// <summary>The player's police car behind a thief that waits by a loop of tracking points.</summary>
public class ChaseScene : DriveScene {
    public ThiefListener thief;
    public TrackingPointMaster trackingPointMaster;
    public UISprite policeStar;

    public ChaseScene() : base(Manager.GameMode.ChaseMode, true) {
        manager.ads = manager.gameObject.AddComponent<AdsManager>();
        gui.lbThiefArrested = Message("ThiefArrested", gui.gameObject, "thief arrested");
        // A 20 × 3 × 20 block spanning y 0 to 3, at the centre of the tracking-point ring.
        Box("Wall", new Vector3(0f, 1.5f, 230f), new Vector3(20f, 3f, 20f), WallLayer);
        // No SteeringSimulation here: the NavMeshAgent added next moves the thief.
        GameObject car = Car("Thief", new Vector3(0f, 0f, 30f), 0f, ThiefLayer, false, false);
        NavMeshAgent agent = car.AddComponent<NavMeshAgent>();
        agent.speed = 25f;
        agent.acceleration = 20f;
        // Added before the thief behaviours are looked up with GetComponent below.
        thief = car.AddComponent<ThiefListener>();
        thief.carLayerMask = 1 << PlayerLayer;
        // Starts switched off and is left out of Activate; the ring is centred at z 230.
        GameObject master = Root("TrackingPoints", new Vector3(0f, 0f, 230f), 0f, false);
        trackingPointMaster = master.AddComponent<TrackingPointMaster>();
        trackingPointMaster.target = car;
        for (int i = 0; i < 8; i++) {
            // Eight points 45° apart, starting at −90°; with radius 150, i = 0 lies at world (0,
            // 80) and i = 2 at (150, 230).
            float angle = (-90f + 45f * i) * Mathf.Deg2Rad;
            SphereCollider sphere = Child("TrackingPoint" + i, master, new Vector3(150f * MathF.Cos(angle), 0f, 150f * MathF.Sin(angle))).AddComponent<TrackingPoint>().GetComponent<SphereCollider>();
            sphere.radius = 5f;
            sphere.isTrigger = true;
        }
        ThiefPersuitBehaviour persuit = car.GetComponent<ThiefPersuitBehaviour>();
        persuit.trackingPointMaster = trackingPointMaster;
        persuit.avoidanceMask = 1 << WallLayer;
        ThiefEscapingBehaviour escaping = car.GetComponent<ThiefEscapingBehaviour>();
        // The star starts hidden; Status prints whether it shows.
        policeStar = escaping.spPoliceStar = Widget<UISprite>("PoliceStar", gui.gameObject, "", false);
        escaping.lbMessage = Message("EscapedAlert", gui.gameObject, "escaped");
        escaping.lbMessage.gameObject.AddComponent<TweenAlpha>();
        ThiefCollisionBehaviour collision = car.GetComponent<ThiefCollisionBehaviour>();
        // The ray starts at the collider's centre, 0.5 up, so a length of 0.6 reaches 0.1 below
        // the ground.
        collision.groundRayDistance = 0.6f;
        collision.groundMask = 1 << GroundLayer;
        // The arrow is a root switched off; ThiefDirectionArrowBehaviour shows it in OnEnable.
        car.GetComponent<ThiefDirectionArrowBehaviour>().arrow = Root("Arrow", Vector3.zero, 0f, false).transform;
        // The thief waits until these are enabled; enabling ThiefBar refills it to maxValue.
        persuit.enabled = escaping.enabled = car.GetComponent<ThiefBar>().enabled = car.GetComponent<ThiefDirectionArrowBehaviour>().enabled = false;
        Activate();
    }

    public override string Status() {
        ThiefEscapingBehaviour escaping = thief.GetComponent<ThiefEscapingBehaviour>();
        // The bar value and countdown are printed only while the escape behaviour runs.
        string flight = escaping.enabled ? string.Format("fleeing bar={0:F0} countdown={1:F1}", thief.GetComponent<ThiefBar>().value, escaping.GetTimeToEscaping()) : "waiting";
        return string.Format("{0} lights={1} thief={2} {3}{4} star={5} ads={6} gui={7}", PlayerStatus(), Lights(player), Place(thief.transform), flight,
            thief.Impact() ? " impact" : "", policeStar.gameObject.activeSelf ? "on" : "off", manager.ads.counting ? "counting" : "cancelled", Shown());
    }
}

/// <summary>The menu with the current car on show and the garage screen, closed until opened.</summary>
public class GarageScene : Scene {
    public GarageManager garage;
    public GUIMenuLogic menu;
    public UIButton btCancel;

    public GarageScene(Manager.GameMode mode) : base(mode) {
        manager.billingManager = manager.gameObject.AddComponent<BillingManager>();
        // Six cars, indexed together: odd indices are police cars, cars 0, 1 and 5 are owned, and
        // the prices follow in order.
        bool[] police = { false, true, false, true, false, true };
        bool[] bought = { true, true, false, false, false, true };
        float[] prices = { 0f, 0f, 500f, 800f, 1500f, 2000f };
        manager.infoCarPrefabs = police.Select((p, i) => {
            InfoCar info = Root("Car" + i, Vector3.zero, 0f, false).AddComponent<InfoCar>();
            info.gameObject.AddComponent<Rigidbody>();
            info.police = p;
            info.isBought = bought[i];
            info.price = prices[i];
            return info;
        }).ToArray();
        // Car 1 is the first police car; indexCurrentCar keeps its default of 0, which matches the
        // car shown.
        manager.indexCurrentPoliceCar = 1;
        menu = Root("Menu").AddComponent<GUIMenuLogic>();
        // A copy of car 0 at (0, 0, 5), turned 150°; it is switched on after Activate.
        menu.currentCar = (GameObject) Object.Instantiate(manager.infoCarPrefabs[0].gameObject, new Vector3(0f, 0f, 5f), Quaternion.Euler(0f, 150f, 0f));
        // Closed until the "open" command.
        GameObject screen = Root("Garage", Vector3.zero, 0f, false);
        garage = menu.garageManager = screen.AddComponent<GarageManager>();
        garage.guiMenuLogic = menu;
        garage.BtSelectCar = Button("BtSelectCar", screen, menu.OnSelectCar);
        garage.btBuy = Button("BtBuy", screen, garage.UnlockSelected);
        garage.btNextCar = Button("BtNextCar", screen, menu.OnNextCar);
        garage.btPrevCar = Button("BtPrevCar", screen, menu.OnPrevCar);
        btCancel = Button("BtCancel", screen, menu.OnCancel);
        garage.spPrice = Widget<UISprite>("SpPrice", screen);
        // The price label is a child of the price sprite, so hiding the sprite hides the price,
        // and Status then prints "-".
        garage.lbPrice = Widget<UILabel>("LbPrice", garage.spPrice.gameObject);
        garage.lbCredits = Widget<UILabel>("LbCredits", screen, "0");
        Activate();
        menu.currentCar.SetActive(true);
    }

    private static UIButton Button(string name, GameObject screen, Action onClick) {
        UIButton button = Child(name, screen, Vector3.zero).AddComponent<UIButton>();
        button.onClick = onClick;
        return button;
    }

    /// <summary>open shows the garage; the other commands click a button, if it shows.</summary>
    public override string Command(string line) {
        UIButton button = null;
        switch (line) {
            case "open": garage.gameObject.SetActive(true); break;
            case "next": button = garage.btNextCar; break;
            case "prev": button = garage.btPrevCar; break;
            case "buy": button = garage.btBuy; break;
            case "select": button = garage.BtSelectCar; break;
            case "cancel": button = btCancel; break;
            default: return "unknown command: " + line + " (open, next, prev, buy, select, cancel)";
        }
        // A click on a button whose object is not active in the hierarchy is refused and reported.
        if (button != null && !button.gameObject.activeInHierarchy) {
            return line + ": the button is not shown";
        }
        if (button != null) {
            button.onClick();
        }
        // A frame runs after every accepted command, so a Destroy queued by PutCar is carried out
        // before Status.
        Engine.RunFrame();
        return null;
    }

    public override string Status() {
        InfoCar car = menu.currentCar.GetComponent<InfoCar>();
        // Substring(2) drops "Bt" and "Car" is removed: BtNextCar becomes "next" and BtCancel
        // becomes "cancel".
        string buttons = string.Join(",", new[] { garage.btPrevCar, garage.btNextCar, garage.btBuy, garage.BtSelectCar, btCancel }
            .Where(b => b.gameObject.activeInHierarchy).Select(b => b.name.Substring(2).Replace("Car", "").ToLowerInvariant()));
        return string.Format("garage={0} car={1} side={2} bought={3} price={4} credits={5} buttons=[{6}] indices: car={1} police={7} common={8}",
            garage.gameObject.activeSelf ? "open" : "closed", manager.indexCurrentCar, car.police ? "police" : "common", car.isBought ? "yes" : "no",
            garage.spPrice.gameObject.activeInHierarchy ? garage.lbPrice.text : "-", garage.lbCredits.text, buttons, manager.indexCurrentPoliceCar, manager.indexCurrentCommonCar);
    }
}
