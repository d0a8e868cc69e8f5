// The example scene's level parts and the visual prefabs the game loads from Resources.
namespace CannonRun.Example
{
    using UnityEngine;

    public static partial class SceneBuilder
    {
        /// <summary>Layer of the cannons; the trajectory dots stop at anything on layers 9 to 11.</summary>
        public const int CannonLayer = 10;

        /// <summary>
        /// The five tutorial parts in play order (general, auto, blocks and exploding, turn, stars). Parts are
        /// laid out from their first cannon at y 0 upwards, each ending with a cannon; 5 m between cannons, or
        /// 5 m up and 2.5 m across for a cannon turned 20 degrees (a shot turned 20 degrees is 2.46 m aside
        /// after 5 m).
        /// </summary>
        private static LevelPart[] TutorialParts()
        {
            // Each Part call builds its items before the call, because C# evaluates the arguments
            // first. In Tutorial Turn the cannon at y 5 turns 20 degrees left, so its shot is
            // about 2.46 m left by y 10. The next cannon sits at x -2.5 turned -20 degrees, so its
            // shot comes 2.5 m back and meets the last cannon at x 0, y 15.
            LevelPart[] parts =
            {
                Part("Tutorial Start", 0, Standard(0, 0), Fruit(0, 2.5f), Standard(0, 5), Fruit(0, 7.5f), Standard(0, 10)),
                Part("Tutorial Auto", 0, Standard(0, 0), Fruit(0, 2.5f), Auto(0, 5), Fruit(0, 7.5f), Standard(0, 10)),
                Part("Tutorial Blocks", 0, Standard(0, 0), Fruit(0, 2.5f), Block(2.5f, 2.5f, Obstacle.ObstacleType.SMALL), Exploding(0, 5),
                    Block(-2.5f, 7.5f, Obstacle.ObstacleType.MEDIUM), Standard(0, 10)),
                Part("Tutorial Turn", 0, Standard(0, 0), Turn(0, 5, 20), Fruit(-1, 7.5f), Standard(-2.5f, 10, -20), Standard(0, 15)),
                Part("Tutorial Stars", 0, Standard(0, 0), Fruit(0, 2.5f), Standard(0, 5), Fruit(0, 7.5f), Standard(0, 10), Fruit(0, 12.5f), Standard(0, 15)),
            };
            // TutorialIndex is the position in this array, so reordering the parts above also
            // renumbers them.
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i].IsTutorial = true;
                parts[i].TutorialIndex = i;
            }
            return parts;
        }

        /// <summary>Four parts of difficulty 0 (the least EndlessLevel wants there), two of each other difficulty.</summary>
        private static LevelPart[] LevelParts()
        {
            // Difficulty counts: Stack, Autopilot, Zigzag and Blast are 0; Turn Left and Ring 1;
            // Slider and Slurpy 2; Swing and Big Blocks 3; Gauntlet and Exploding Turn 4. Zigzag
            // uses the 20-degree rule both ways: the cannon at x 0 turned -20 sends the shot right
            // to x 2.5, and that cannon, turned 20, sends it back to x 0 at y 10.
            return new[]
            {
                Part("Stack", 0, Standard(0, 0), Fruit(0, 2.5f), Standard(0, 5), Block(3, 5, Obstacle.ObstacleType.SMALL), Fruit(0, 7.5f), Standard(0, 10)),
                Part("Autopilot", 0, Standard(0, 0), Fruit(0, 2.5f), Auto(0, 5), Fruit(0, 7.5f), Standard(0, 10)),
                Part("Zigzag", 0, Standard(0, 0, -20), Fruit(1, 2.5f), Standard(2.5f, 5, 20), Fruit(1.5f, 7.5f), Standard(0, 10)),
                Part("Blast", 0, Standard(0, 0), Exploding(0, 5), Move(Fruit(-1, 7.5f), 2, 0, 1.5f), Standard(0, 10)),
                Part("Turn Left", 1, Standard(0, 0), Turn(0, 5, 20), Standard(-2.5f, 10, -20), Fruit(-1.2f, 12.5f), Standard(0, 15)),
                Part("Ring", 1, Standard(0, 0), Standard(0, 5), Rotator(0, 7.5f, 4, Block(2, 0, Obstacle.ObstacleType.SMALL), Block(-2, 0, Obstacle.ObstacleType.SMALL), Fruit(0, 2), Fruit(0, -2)), Standard(0, 10)),
                Part("Slider", 2, Standard(0, 0), Move(Standard(0, 5), 3, 0, 1.5f), Block(-2.5f, 7.5f, Obstacle.ObstacleType.MEDIUM), Standard(0, 10)),
                Part("Slurpy", 2, Standard(0, 0), Move(Block(2.5f, 2.5f, Obstacle.ObstacleType.SLURPY), -5, 0, 2), Standard(0, 5), Fruit(0, 7.5f), Standard(0, 10)),
                Part("Swing", 3, Standard(0, 0), Swing(0, 5, 40, 20), Standard(-2.5f, 10, -20), Standard(0, 15)),
                Part("Big Blocks", 3, Standard(0, 0), Move(Block(-3, 3, Obstacle.ObstacleType.BIG), 6, 0, 2), Standard(0, 6), Fruit(0, 8.5f), Standard(0, 11)),
                Part("Gauntlet", 4, Standard(0, 0), Move(Block(-3, 2.5f, Obstacle.ObstacleType.MEDIUM), 6, 0, 1.5f), Standard(0, 5),
                    Rotator(0, 7.5f, 4, Block(2, 0, Obstacle.ObstacleType.SMALL), Block(-2, 0, Obstacle.ObstacleType.SMALL)), Auto(0, 10),
                    Fruit(0, 12.5f), Standard(0, 15)),
                Part("Exploding Turn", 4, Standard(0, 0), Exploding(0, 5), Turn(0, 10, 20), Standard(-2.5f, 15, -20), Standard(0, 20)),
            };
        }

        /// <summary>
        /// Items are reparented with worldPositionStays false, so the x and y each one was given
        /// become local positions within the part. Difficulty is set before the part goes through
        /// Template.
        /// </summary>
        private static LevelPart Part(string _name, int _difficulty, params Component[] _items)
        {
            LevelPart part = Go(_name).AddComponent<LevelPart>();
            part.Difficulty = _difficulty;
            foreach (Component item in _items)
            {
                item.transform.SetParent(part.transform, false);
            }
            return Template(part);
        }

        /// <summary>
        /// The object is named from the enum value, e.g. STANDARDCannon or AUTOCannon, and a
        /// positive z angle turns it left. Layer 10 is the layer the trajectory dots stop at, and
        /// the trigger box reports contact without blocking movement.
        /// </summary>
        private static Cannon Standard(float _x, float _y, float _angle = 0f, Cannon.CannonType _type = Cannon.CannonType.STANDARD)
        {
            GameObject go = Go(_type + "Cannon", null, _x, _y);
            go.transform.localEulerAngles = new Vector3(0f, 0f, _angle);
            go.layer = CannonLayer;
            go.AddComponent<BoxCollider>().isTrigger = true;
            Cannon cannon = go.AddComponent<Cannon>();
            cannon.Type = _type;
            cannon.Force = CannonForce;
            return cannon;
        }

        private static Cannon Auto(float _x, float _y)
        {
            // Only the cannon type differs from a standard cannon; position, layer, collider and
            // force are the same.
            return Standard(_x, _y, 0f, Cannon.CannonType.AUTO);
        }

        private static Cannon Exploding(float _x, float _y)
        {
            // Explode is a flag on a standard cannon, not a cannon type, so the name Standard gave
            // is replaced to tell the two apart.
            Cannon cannon = Standard(_x, _y);
            cannon.Explode = true;
            cannon.name = "ExplodingCannon";
            return cannon;
        }

        /// <summary>
        /// Turns towards _angle (to the left) while the touch is held: 2 s per leg at difficulty 1 (Rotate doubles
        /// RotateTime for the yoyo).
        /// </summary>
        private static Cannon Turn(float _x, float _y, float _angle)
        {
            // TURN with ROTATE_TO makes the cannon swing to RotateTo. With the 20 both callers
            // pass, the cannon after a turn sits 2.5 m to the left, by the layout rule of the
            // tutorial parts.
            Cannon cannon = Standard(_x, _y, 0f, Cannon.CannonType.TURN);
            cannon.RotateDirection = Rotateable.RotateDirectionType.ROTATE_TO;
            cannon.RotateTo = _angle;
            cannon.RotateTime = 1f;
            return cannon;
        }

        /// <summary>Swings in steps to _angle and back while it holds the player, a step every 0.5 s.</summary>
        private static Cannon Swing(float _x, float _y, float _angle, float _step)
        {
            // Unlike Turn, this keeps the STANDARD type and adds RotationStep. In the Swing part,
            // 40 degrees in 20-degree steps is two steps each way, 1 s at a step every 0.5 s, and
            // the next cannon at x -2.5 matches the 20-degree step.
            Cannon cannon = Standard(_x, _y);
            cannon.RotateDirection = Rotateable.RotateDirectionType.ROTATE_TO;
            cannon.RotateTo = _angle;
            cannon.RotationStep = _step;
            cannon.RotateTime = 0.5f;
            return cannon;
        }

        private static Pickup Fruit(float _x, float _y)
        {
            GameObject go = Go("Pickup", null, _x, _y);
            // A trigger sphere of radius 0.4 m reports contact without stopping the shot.
            SphereCollider collider = go.AddComponent<SphereCollider>();
            collider.isTrigger = true;
            collider.radius = 0.4f;
            return go.AddComponent<Pickup>();
        }

        private static Obstacle Block(float _x, float _y, Obstacle.ObstacleType _type)
        {
            // The name follows the enum value, e.g. ObstacleSMALL. This object gets no collider of
            // its own, while each block visual registered below carries a BoxCollider.
            Obstacle obstacle = Go("Obstacle" + _type, null, _x, _y).AddComponent<Obstacle>();
            obstacle.Type = _type;
            return obstacle;
        }

        /// <summary>A ring turning left once in _seconds, carrying the items placed around its centre.</summary>
        private static Group Rotator(float _x, float _y, float _seconds, params Component[] _items)
        {
            // RotateTime here is the time for one full turn. Children keep their given x and y as
            // offsets from the ring's centre, so Block(2, 0) sits 2 m right of it.
            Group group = Go("Rotator", null, _x, _y).AddComponent<Group>();
            group.Type = Group.GroupType.ROTATOR;
            group.RotateDirection = Rotateable.RotateDirectionType.ENDLESS_LEFT;
            group.RotateTime = _seconds;
            foreach (Component item in _items)
            {
                item.transform.SetParent(group.transform, false);
            }
            return group;
        }

        /// <summary>Moves the item to its place plus (_dx, _dy) and back, a leg taking _seconds.</summary>
        private static T Move<T>(T _item, float _dx, float _dy, float _seconds) where T : Moveable
        {
            // MoveToPosition is an offset, not a target. Fruit(-1, 7.5) moved by (2, 0) travels
            // between x -1 and x 1, and the Slurpy block moves from x 2.5 to x -2.5.
            _item.MoveToPosition = new Vector2(_dx, _dy);
            _item.MoveDuration = _seconds;
            return _item;
        }

        /// <summary>The prefabs the game instantiates or loads by Resources path.</summary>
        private static void RegisterResources(Game _game)
        {
            // The turn visual is finished first, so that the cannon visual can hold it as its
            // TurnCannonVisualPrefab.
            TurnCannonVisual turn = Go("TurnCannonVisual").AddComponent<TurnCannonVisual>();
            Fill(turn);
            CannonVisual cannon = Go("CannonVisuals").AddComponent<CannonVisual>();
            cannon.TurnCannonVisualPrefab = Template(turn);
            // The cannon mesh and its Animator sit on a child object, and the Animator carries an
            // AnimationStateChange behaviour.
            GameObject asset = Go("Cannon_Asset", cannon.transform);
            asset.AddComponent<SkinnedMeshRenderer>().sharedMaterial = Mat("Cannon");
            asset.AddComponent<Animator>().AddBehaviour<AnimationStateChange>();
            Fill(cannon);
            // Each key is the Resources path the game loads, so a renamed key must still match the
            // game's own path.
            Engine.AddResource("Cannons/CannonVisuals", cannon.gameObject);

            GroupVisual group = Go("RotatorVisual").AddComponent<GroupVisual>();
            Fill(group);
            Engine.AddResource("Groups/RotatorVisual", group.gameObject);

            ObstacleEnemyVisual enemy = Go("ObstacleEnemyVisual").AddComponent<ObstacleEnemyVisual>();
            enemy.gameObject.AddComponent<BoxCollider>();
            enemy.ObstacleEnemyAsset = Go("ObstacleEnemyAsset", enemy.transform);
            enemy.ObstacleEnemyAsset.AddComponent<Animator>().AddBehaviour<AnimationStateChange>();
            Fill(enemy);
            Engine.AddResource("Obstacles/ObstacleEnemyVisual", enemy.gameObject);
            // The three block visuals differ only in collider size: Small 1 by 1 by 1 m, Medium 2
            // by 1 by 1 m, Big 3 by 2 by 1 m. They are registered as Obstacles/ObstacleSmallVisual
            // and so on.
            foreach ((string type, Vector3 size) in new[] { ("Small", Vector3.one), ("Medium", new Vector3(2f, 1f, 1f)), ("Big", new Vector3(3f, 2f, 1f)) })
            {
                ObstacleVisual block = Go("Obstacle" + type + "Visual").AddComponent<ObstacleVisual>();
                block.gameObject.AddComponent<BoxCollider>().size = size;
                Fill(block);
                Engine.AddResource("Obstacles/Obstacle" + type + "Visual", block.gameObject);
            }

            PickupVisual pickup = Go("Pickup_Visual").AddComponent<PickupVisual>();
            pickup.FruitAsset = Go("FruitAsset", pickup.transform);
            pickup.FruitAsset.AddComponent<SkinnedMeshRenderer>();
            pickup.FruitFX = Fx("FruitFX", pickup.transform);
            pickup.HeartFX = Fx("HeartFX", pickup.transform);
            // The score text sits 1 m above the pickup, with its PickupScore on the same object as
            // the TextMeshPro.
            GameObject score = Go("PickupScore", pickup.transform, 0f, 1f);
            score.AddComponent<TMPro.TextMeshPro>();
            pickup.PickupScore = score.AddComponent<PickupScore>();
            Engine.AddResource("Pickups/Pickup_Visual", pickup.gameObject);
            foreach (string material in new[] { "AimingHelp", "Pickup_Fruits", "heart" })
            {
                // Materials go in under Pickups/Materials/, e.g. Pickups/Materials/heart.
                Engine.AddResource("Pickups/Materials/" + material, Mat(material));
            }

            // The notification prefabs are registered last, under UI/ keys, and get the game for
            // their hide-all clicks.
            RegisterNotifications(_game);
        }
    }
}
