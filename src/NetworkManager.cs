/*
 * Links this game instance to a Socket.IO server for lobby and online play. Start registers
 * handlers for server events and then connects. Outgoing messages go through Emit, which always
 * adds this instance's uuid and username. Incoming events update the lobby list, start invited
 * games, apply dice rolls and replay moves through InputManager. Online status is kept in the
 * status icon's colour, which the connect and disconnect handlers set and IsOnline reads back.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Firesplash.GameDevAssets.SocketIOPlus;
using UnityEngine;
using UnityEngine.UI;

public class NetworkManager : MonoBehaviour
{

    [SerializeField] private SocketIOClient io; // DI - socket IO client
    [SerializeField] private OpponentManager opponentManager; // DI - opponentManager
    [SerializeField] InputManager inputManager; // DI
    [SerializeField] StateManager stateManager; // DI
    [SerializeField] LobbyManager lobbyManager; // DI
    [SerializeField] AnimatedLobby animatedLobby; // DI
    [SerializeField] DiceRoller diceRoller; // DI

    private Image statusIcon; // Icon indicating online/offline for stone

    /// <summary>
    /// A new GUID each run, so two copies of the game under one name can still be told apart, as
    /// the dicerolled handler does.
    /// </summary>
    private string uniqueID; // Unique identifier of this game instance
    private string username; // the player's username

    private List<int> latestDiceRoll = new List<int>(); // the most recent value received from the server
    /// <summary>
    /// Set true when a roll is expected and cleared only by the dicerolled handler.
    /// </summary>
    private bool waitingOnServerToReturnDiceRoll;

    void Awake()
    {
        io = GetComponent<SocketIOClient>();
        uniqueID = System.Guid.NewGuid().ToString();
    }

    void Start()
    {
        statusIcon = transform.GetChild(1).GetComponent<Image>();

        DefineCallbacks();

        io.Connect();
    }

    void OnDisable()
    {
        Debug.Log("NetworkManager OnDestroy handler");
        Disconnect();
    }

    private void DebugEmit(string command, Dictionary<string, string> payload)
    {
        // Pong replies are answered on every ping, so they are left out of the log.
        if (command != "playerpong")
        {
            string result = "\nEMIT " + command + " ";
            foreach (var (key, value) in payload)
            {
                result += ", " + key + "=" + value;
            }

            Debug.Log(result);
        }
    }

    private Dictionary<string, string> PrepPayload()
    {
        Dictionary<string, string> payload = new Dictionary<string, string>();

        payload.Add("uuid", uniqueID);
        payload.Add("name", username);

        return payload;
    }

    /// <summary>
    /// Args are added after uuid and name with Dictionary.Add, so an args entry with either of
    /// those keys throws an ArgumentException.
    /// </summary>
    private void Emit(string command, Dictionary<string, string> args = null)
    {
        Dictionary<string, string> payload = PrepPayload();

        if (args != null)
        {
            foreach (var (key, value) in args)
            {
                payload.Add(key, value);
            }
        }

        DebugEmit(command, payload); // Check payload before final send

        io.D.Emit(command, payload); // Send
    }

    public void Disconnect()
    {
        // When online, the socket closes only inside the acknowledgement callback, after the
        // server has answered the unregister message.
        if (IsOnline())
        {
            Debug.Log("Unregister and disconnect");
            Dictionary<string, string> payload = PrepPayload();
            DebugEmit("unregister", payload);
            io.D.Emit("unregister", payload, (object[] data) =>
            {
                io.Disconnect();
            });
        }
        else
        {
            io.Disconnect();
        }
    }

    private void DefineCallbacks()
    {
        // Define callbacks to handle messages received from server
        io.D.On("connect", () =>
        {
            Debug.Log("> RECV 'connect'");
            Debug.Log("CONNECTED");
            // Green with a red component of 0 is what IsOnline tests for.
            statusIcon.color = new Color32(0, 255, 0, 255);

            if (username != "") // Whenever connection resets, push our updated username to the server
            {
                // Resending the name after every connect means the server has it again after a
                // reconnect.
                UpdateUsername(username);
            }
        });

        io.D.On("disconnect", (string reason) =>
        {
            Debug.Log("> RECV 'disconnect' reason=" + reason);
            Debug.Log("DISCONNECTED (" + reason + ")");
            statusIcon.color = new Color32(255, 0, 0, 255);
        });

        // Called upon a username update event by any player, updates the names represented in display list
        io.D.On("connectedplayers", (Dictionary<string, string> data) =>
        {
            // List updates are ignored while the opponent list is not shown in the scene.
            if (opponentManager.gameObject.activeInHierarchy)
            {
                opponentManager.ResetPlayerList(); 

                if (username != null && username != "")
                {
                    // The value for each name is compared with "None"; any other value gives true
                    // for the second ShowPlayer argument. The own entry is shown first and then
                    // removed so it is not listed a second time.
                    opponentManager.ShowPlayer(username, data[username] != "None"); // Always show player's username
                    data.Remove(username);
                }

                // Sort data by username
                IEnumerable<KeyValuePair<string, string>> orderedData = data.OrderBy(item => item.Key);

                // data is keyed by username
                foreach (var kvp in orderedData)
                {
                    opponentManager.ShowPlayer(kvp.Key, kvp.Value != "None");
                }


            }

        });

        // Received when there is a forfeit by any player
        io.D.On("forfeit", (Dictionary<string, string> data) =>
        {
            Debug.Log("> RECV 'forfeit' data:  " + Stringify(data));
            string uuid = data["uuid"];
            string name = data["name"];
            Debug.Log("FORFEIT BY " + name + ", UUID = " + uuid);
            stateManager.GameForfeited(name);
        });

        io.D.On("playerping", () =>
        {
            Emit("playerpong");

        });

        io.D.On("broughtintogame", (Dictionary<string, string> data) =>
        {
            Debug.Log("> RECV 'broughtintogame' data:  " + Stringify(data));

            try
            {
                // If a key is missing or a value is not a number, the exception is caught below
                // and only logged, so no game starts.
                int inviterPlayerNumber = System.Convert.ToInt32(data["inviterid"]);
                int invitedPlayerNumber = System.Convert.ToInt32(data["inviteeid"]);

                string inviter = data["inviter"];
                string invitee = data["invitee"];
                string uuid = data["uuid"];

                lobbyManager.SetPlayerID(invitedPlayerNumber);
                lobbyManager.SetOpponentName(inviter);

                // Configure the proper player types based on who is player 1 and player 2
                if (inviterPlayerNumber == 1)
                {
                    stateManager.UpdatePlayer1Type(0);
                    stateManager.UpdatePlayer2Type(2);
                }
                else
                {
                    stateManager.UpdatePlayer1Type(2);
                    stateManager.UpdatePlayer2Type(0);
                }

                animatedLobby.AnimateFadeOut();
                lobbyManager.PlayGame();
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
            }
        });

        // Received when the server responds to this client's "requestdiceroll,"
        // as well as whenever it broadcasts to other clients a roll event
        io.D.On("dicerolled", (Dictionary<string, string> data) =>
        {
            Debug.Log("> RECV 'dicerolled' data:  " + Stringify(data));

            // Parse data
            string[] tmpStringDice = data["dice"].Split(',');
            string name = data["name"];
            string uuid = data["uuid"];

            int[] tmpIntDice = tmpStringDice.Select(s => int.Parse(s)).ToArray();

            // Print results
            string result = "";
            foreach (int val in tmpIntDice)
            {
                result += val.ToString() + ", ";
            }

            Debug.Log("MYNAME = " + this.username + ", THEY = " + name + " -> DICE RECEIVED: " + result);

            // Copy results
            latestDiceRoll = tmpIntDice.ToList();
            waitingOnServerToReturnDiceRoll = false;

            // Values are applied to the roller before the animation, so a replayed roll shows the
            // server's numbers.
            diceRoller.SetDiceValues(latestDiceRoll.ToArray());

            // Play animation if the dice was not rolled by this instance of the game
            if (uniqueID != uuid)
            {
                StartCoroutine(diceRoller.PlayAnimation());
            }

        });

        io.D.On("moverequested", (Dictionary<string, string> data) =>
        {
            Debug.Log("> RECV 'moverequested' data:  " + Stringify(data));
            try
            {
                bool wasBumped = System.Convert.ToBoolean(data["wasbumped"]);
                int playerId = System.Convert.ToInt32(data["player"]);
                int stoneNo = System.Convert.ToInt32(data["stone"]);
                string name = data["name"];
                Debug.Log(string.Format("PLAYER {0} {1} REQUESTED TO MOVE STONE {2} bump={3}", name, playerId, stoneNo, wasBumped));

                // Moves marked as bumped are logged but not replayed.
                if (!wasBumped)
                {
                    // Synchronize current player 
                    if (stateManager.GetCurrentPlayerId() != playerId)
                    {
                        Debug.Log(string.Format("(SYNC) MY ID = {0}, PLAYER = {1}", stateManager.GetCurrentPlayerId(), playerId));
                        // The current player is first set to the one who moved, so the stone
                        // number resolves against that player's stones in InputManager.
                        stateManager.SetNextPlayer(playerId);
                    }


                    inputManager.MoveNumberedStoneCallback(stoneNo);
                }
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
            }
        });
    }

    // username buisness
    public void UpdateUsername(string s)
    {
        // A null name or one shorter than the lobby minimum is ignored, and the previous username
        // stays in place.
        if (s != null && s.Length >= LobbyManager.minNameLength)
        {
            username = s; // My name in this instance

            if (IsOnline())
            {
                var data = new Dictionary<string, string>
                {
                    ["updateto"] = username
                };
                Emit("updateusername", data); // Send to server
            }
            else
            {
                // Offline, the list shows just this player's own name, since no server list
                // arrives.
                opponentManager.ResetPlayerList();
                opponentManager.ShowPlayer(username, false);
            }
        }
    }

    public void BringPlayerAlong()
    {
        string tmpPlayerToPlayAgainst = opponentManager.GetSelectedOpponent();

        // An empty selection sends no invitation.
        if (tmpPlayerToPlayAgainst != "")
        {
            var data = new Dictionary<string, string>
            {
                ["inviter"] = username,
                ["invitee"] = tmpPlayerToPlayAgainst,
                ["inviterid"] = opponentManager.GetInvitingPlayerID().ToString(),
                ["inviteeid"] = opponentManager.GetOpponentID().ToString()
            };
            Emit("bringintogame", data);
        }
    }


    public void RequestDiceRoll(int numberOfDice)
    {
        // The flag is set before sending, so WaitingForDiceRoll is already true when the reply
        // comes in.
        waitingOnServerToReturnDiceRoll = true;
        var data = new Dictionary<string, string>
        {
            ["numberofdice"] = numberOfDice.ToString()
        };
        Emit("requestdiceroll", data);
    }

    public void AwaitDiceRoll()
    {
        // Marks a roll as expected without asking the server for one.
        waitingOnServerToReturnDiceRoll = true;
    }

    public bool WaitingForDiceRoll()
    {
        return waitingOnServerToReturnDiceRoll;
    }

    public int[] LatestDiceRoll()
    {
        return latestDiceRoll.ToArray();
    }

    public void SendPotentialMove(PlayerStone stone)
    {
        var data = new Dictionary<string, string>
        {
            ["wasbumped"] = stone.wasBumped.ToString(),
            ["player"] = stone.GetPlayerId().ToString(),
            ["stone"] = stone.GetStoneNumber().ToString()
        };
        Emit("registerpotentialmove", data);
    }

    public void SendCurrentBoardState()
    {
        List<string> playerOne = new List<string>();
        List<string> playerTwo = new List<string>();
        

        // Walks the tile chain from the tile named "Player 1 - 1", following GetNextTile until it
        // returns null.
        Tile playerOneTile = GameObject.Find("Player 1 - 1").GetComponent<Tile>();

        // This chunk of code assumes player one's final destination tile is marked @ Player 1 - 1
        playerOne.Add(null); // Leading empty entry
        do
        {
            PlayerStone stone = playerOneTile.GetOccupier();
            // A tile counts only if it holds player 0's stone; an empty tile or one held by the
            // other player is written as "_".
            string val = stone && stone.GetPlayerId() == 0 ? stone.GetStoneNumber().ToString() : "_";
            playerOne.Add(val);
            playerOneTile = playerOneTile.GetNextTile();
        } while (playerOneTile != null);

        // This chunk assumes that player two's entrance is marked @ Player 2 - 1
        Tile playerTwoTile = GameObject.Find("Player 2 - 1").GetComponent<Tile>();
        playerTwo.Add(null); // Leading empty entry
        do
        {
            PlayerStone stone = playerTwoTile.GetOccupier();
            // The same walk for player 1, starting at "Player 2 - 1" and counting only stones with
            // player id 1.
            string val = stone && stone.GetPlayerId() == 1 ? stone.GetStoneNumber().ToString() : "_";
            playerTwo.Add(val);
            playerTwoTile = playerTwoTile.GetNextTile();
        } while (playerTwoTile != null);



        var payload = new Dictionary<string, string>
        {
            ["0"] = string.Join(", ", playerOne),
            ["1"] = string.Join(", ", playerTwo)
        };
        Emit("syncgamestate", payload);

    }

    public string GetUsername()
    {
        return username;
    }

    public bool IsOnline()
    {
        // This depends on the connect handler's pure green and the disconnect handler's full red.
        return statusIcon.color.r == 0; // Green (online) icon has no red component
    }

    private string Stringify(Dictionary<string, string> dict)
    {
        string result = "";

        foreach(var (key, value) in dict)
        {
            result += key + "=" + value + ", ";
        }

        return result;
    }
}
