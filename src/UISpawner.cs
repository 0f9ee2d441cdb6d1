/*
 * Builds a panel with one toggle per building, tower and enemy setting and keeps at most one of
 * them selected. On a left click it raycasts into the scene and spawns the selected unit at the
 * hit point. Init must be called to supply the game logic and UI before clicks or the close button
 * can work. A terrain hit spawns the unit directly, and a click on a resource places a mine
 * building onto it. Enemies are tied to a hive chosen by hive state, and the dropdown decides how
 * they pick structures to attack.
 */
using Extensions.System.Collections.Generic;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISpawner : MonoBehaviour {
    [SerializeField]
    private Button btnClose;
    [SerializeField]
    private RectTransform rctBuildings;
    [SerializeField]
    private UISpawnerUnitToggle tglTemplateBuilding;
    [SerializeField]
    private RectTransform rctTowers;
    [SerializeField]
    private UISpawnerUnitToggle tglTemplateTower;
    [SerializeField]
    private RectTransform rctEnemies;
    [SerializeField]
    private UISpawnerUnitToggle tglTemplateEnemy;
    [SerializeField]
    private Dropdown drdEnemyStructurePriority;

    private GameLogic _GameLogic;
    private UIManager _UI;
    private UISpawnerUnitToggle activeToggle;
    private bool awaked = false;

    private void Awake() {
        // Init calls Awake itself, so this flag stops listeners and dropdown options from being
        // added twice when Unity also calls it.
        if (awaked) {
            return;
        }
        awaked = true;

        if (btnClose != null) {
            btnClose.onClick.AddListener(() => {
                _UI.HideSpawner();
            });
        }

        if (drdEnemyStructurePriority != null) {
            drdEnemyStructurePriority.AddOptions(new List<Dropdown.OptionData>()
            {
                new Dropdown.OptionData("Hive AI"),
                new Dropdown.OptionData("Closest to hive"),
                new Dropdown.OptionData("Closest to enemy")
            });
            // Option indices 0, 1 and 2 map to the cases in SpawnEnemy.
            drdEnemyStructurePriority.value = 0;
        }
    }

    private void Update() {
        if (GameLogic.isLoadingSaving) {
            return;
        }

        if (Input.GetMouseButtonDown(0) && activeToggle != null) {
            UnitSettings settings = activeToggle.unitSettings;

            Ray mouseScreenRay;
            // The ray can hit both terrain and interactable units. A miss, or a toggle without
            // settings, does nothing.
            if (settings != null &&
                UIManager.GetRayFromPointerIntoScene(out mouseScreenRay) &&
                Physics.Raycast(mouseScreenRay, out RaycastHit hit, Camera.main.farClipPlane, WorldUtils.TerrainLayerMask | WorldUtils.UIInteractionLayerMask)) {
                if (UISceneInputUtilTerrain.IsTerrainHit(hit, WorldUtils.TerrainLayerMask)) {
                    if (settings is BuildingSettings) {
                        SpawnBuilding(settings as BuildingSettings, hit.point);
                    } else if (settings is TowerSettings) {
                        SpawnTower(settings as TowerSettings, hit.point);
                    } else if (settings is EnemySettings) {
                        // The MoleEster enemy type is spawned through its own manager instead of
                        // the hive-based path.
                        if (((EnemySettings)settings).EnemyType != EEnemy.MoleEster) {
                            SpawnEnemy(settings as EnemySettings, hit.point);
                        } else {
                            SpawnMoleEster(hit.point);
                        }
                    }
                } else {
                    IUnit hitUnit = UISceneInputUtilUnit.GetUnitHit(hit, WorldUtils.UIInteractionLayerMask);
                    if (hitUnit != null) {
                        SectorResource hitResource = hitUnit as SectorResource;
                        // Only a setting whose prefab carries a MineController can go onto a
                        // resource. The mine is spawned at the hit point and then moved onto the
                        // resource.
                        if (hitResource != null && settings.prefab.GetComponent<MineController>() != null) {
                            MineController mine = SpawnBuilding(settings as BuildingSettings, hit.point) as MineController;
                            mine.RelocateOnResource(hitResource, mine.transform.rotation);
                        }
                    }
                }
            }
        }
    }

    private void OnDisable() {
        if (activeToggle != null) {
            // Reopening the panel starts with no unit armed. The isOn setter keeps this from
            // raising the toggle's event.
            activeToggle.isOn = false;
            activeToggle = null;
        }
    }

    public void Init(GameLogic gameLogic, UIManager ui) {
        // Running Awake here sets up the close button and dropdown even if the object has not been
        // activated yet.
        Awake();

        _GameLogic = gameLogic;
        _UI = ui;

        CreateToggles(rctBuildings, tglTemplateBuilding, _GameLogic.gameSettings.Buildings().Cast<UnitSettings>());
        CreateToggles(rctTowers, tglTemplateTower, _GameLogic.gameSettings.Towers().Cast<UnitSettings>());
        CreateToggles(rctEnemies, tglTemplateEnemy, _GameLogic.gameSettings.Enemies().Cast<UnitSettings>());
    }

    private void CreateToggles(RectTransform root, UISpawnerUnitToggle template, IEnumerable<UnitSettings> units) {
        if (root == null || template == null) {
            return;
        }

        // The template stays hidden and only serves as the source for clones. Each clone is shown,
        // bound to one setting and listened to, in order of localized name.
        template.gameObject.SetActive(false);
        template.isOn = false;

        foreach (UnitSettings settings in units.OrderBy(x => x.localizedName)) {
            UISpawnerUnitToggle newToggle = Instantiate(template, root, false);
            newToggle.gameObject.SetActive(true);
            newToggle.Init(settings);
            newToggle.onValueChanged += Toggle_onValueChanged;
        }
    }

    private BuildingController SpawnBuilding(BuildingSettings settings, Vector3 position) {
        BuildingController newBuilding = _GameLogic.structureManager.SpawnBuilding(_GameLogic.player, settings, position, GetRandomRotation(), false);
        if (newBuilding != null) {
            newBuilding.Land();

            // Only an HQ placed while the player has none is registered and starts deployed. Any
            // later HQ is just landed.
            if (newBuilding is HQController && _GameLogic.player.structures.hq == null) {
                (newBuilding as HQController).StartDeployed();
                _GameLogic.player.structures.RegisterHQ(newBuilding as HQController);
            }
        }
        return newBuilding;
    }

    private TowerController SpawnTower(TowerSettings settings, Vector3 position) {
        TowerController newTower = _GameLogic.structureManager.SpawnTower(_GameLogic.player, settings, position, GetRandomRotation(), false);
        if (newTower != null) {
            newTower.Land();
        }
        return newTower;
    }

    private MoleEsterController SpawnMoleEster(Vector3 position) {
        return _GameLogic.moleEsterManager.SpawnMoleEsterAt(position);
    }

    private EnemyController SpawnEnemy(EnemySettings settings, Vector3 position) {
        // Hives are searched in a fixed order: attacking, idle, ready, sleeping, then all hives.
        // Within each group, hives with a target structure come first, and only hives whose
        // settings list this enemy count. The first non-empty set wins.
        IEnumerable<Hive> foundHives = IEnumerableExtensions.Empty<Hive>();

        if (!foundHives.Any()) {
            foundHives = _GameLogic.hiveManager.activeAttackingHives.Where(x => x.hiveSettings.availableEnemies.Contains(settings) && x.targetStructure != null);
            if (!foundHives.Any()) {
                foundHives = _GameLogic.hiveManager.activeAttackingHives.Where(x => x.hiveSettings.availableEnemies.Contains(settings));
            }
        }

        if (!foundHives.Any()) {
            foundHives = _GameLogic.hiveManager.activeIdleHives.Where(x => x.hiveSettings.availableEnemies.Contains(settings) && x.targetStructure != null);
            if (!foundHives.Any()) {
                foundHives = _GameLogic.hiveManager.activeIdleHives.Where(x => x.hiveSettings.availableEnemies.Contains(settings));
            }
        }

        if (!foundHives.Any()) {
            foundHives = _GameLogic.hiveManager.readyHives.Where(x => x.hiveSettings.availableEnemies.Contains(settings) && x.targetStructure != null);
            if (!foundHives.Any()) {
                foundHives = _GameLogic.hiveManager.readyHives.Where(x => x.hiveSettings.availableEnemies.Contains(settings));
            }
        }

        if (!foundHives.Any()) {
            foundHives = _GameLogic.hiveManager.sleepingHives.Where(x => x.hiveSettings.availableEnemies.Contains(settings) && x.targetStructure != null);
            if (!foundHives.Any()) {
                foundHives = _GameLogic.hiveManager.sleepingHives.Where(x => x.hiveSettings.availableEnemies.Contains(settings));
            }
        }

        if (!foundHives.Any()) {
            foundHives = _GameLogic.hiveManager.allHives.Where(x => x.hiveSettings.availableEnemies.Contains(settings));
        }

        Hive foundHive = null;
        if (foundHives.Any()) {
            // Random.Range with ints excludes its upper bound, so with 3 hives the index is 0, 1
            // or 2.
            foundHive = foundHives.ElementAt(UnityEngine.Random.Range(0, foundHives.Count()));
        }

        EnemyController newEnemy = null;
        // An active hive uses the spawn overload that takes a structure priority. No hive, or an
        // inactive one, uses the other overload.
        if (foundHive != null && foundHive.state != Hive.EHiveState.Inactive) {
            StructurePriority structurePriority;
            if (drdEnemyStructurePriority != null) {
                // Option 0 asks the hive for its own priority and 1 targets structures closest to
                // the hive. Option 2 or any other value passes null.
                switch (drdEnemyStructurePriority.value) {
                    case 0:
                        structurePriority = foundHive.CreateStructurePriority(settings);
                        break;
                    case 1:
                        structurePriority = new ClosestToHiveStructurePriority(foundHive, _GameLogic.structureManager);
                        break;
                    case 2:
                        structurePriority = null;
                        break;
                    default:
                        structurePriority = null;
                        break;
                }
            } else {
                structurePriority = null;
            }

            newEnemy = _GameLogic.enemyManager.SpawnEnemy(foundHive, settings, structurePriority, position, GetRandomRotation());
            // If the new enemy ended up with a hive priority, its attack strategy is cleared.
            HiveStructurePriority hiveStructurePriority = newEnemy.structurePriority as HiveStructurePriority;
            if (hiveStructurePriority != null) {
                hiveStructurePriority.attackStrategy = null;
            }
        } else {
            newEnemy = _GameLogic.enemyManager.SpawnEnemy(foundHive, settings, position, GetRandomRotation());
        }

        if (newEnemy != null) {
            newEnemy.MakeTargetable();
        }

        return newEnemy;
    }

    private Quaternion GetRandomRotation() {
        // A random sphere direction is flattened onto the ground plane to give a random yaw. A
        // purely vertical pick falls back to +z, so Normalize and LookRotation get a non-zero
        // vector.
        Vector3 randomDir = Random.onUnitSphere;
        randomDir.y = 0f;
        if (randomDir.x == 0f && randomDir.z == 0f) {
            randomDir.z = 1f;
        }
        randomDir.Normalize();
        return Quaternion.LookRotation(randomDir);
    }

    private void Toggle_onValueChanged(UISpawnerUnitToggle toggle, bool isOn) {
        // Selecting a toggle quietly deselects the previous one through its isOn setter, so at
        // most one unit is armed. A toggle turning off clears the selection only if it was the
        // armed one.
        if (isOn) {
            if (activeToggle != null) {
                activeToggle.isOn = false;
                activeToggle = null;
            }
            activeToggle = toggle;
        } else if (activeToggle == toggle) {
            activeToggle = null;
        }
    }
}
