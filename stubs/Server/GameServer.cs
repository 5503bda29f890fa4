// Plain stand-in for the game's server: the MessagePack protocol of src/EvvoNex/Api/Api.cs over HTTP, state in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Google.FlatBuffers;
using MessagePack;
using MessagePack.Resolvers;
using Newtonsoft.Json.Linq;
using Obj = System.Collections.Generic.Dictionary<string, object>;

namespace Server;

public class ServerPlayer
{
    public string PublicId, Token, Username = "", SocialId, FacebookId, DeviceId, ReferralCode, PushToken;
    public int Coins, Gems, Xp, Level = 1, NextLevelXp, SkillPoints, ReferralTokens, Character;
    public int OnboardingTutorialsCompleted, BonusTutorialsCompleted;
    public bool IsAdmin;
    // Per bonus ("chili", ...) { unlocked 0/1, level, stock }; per character ("dundy", ...) { unlocked 0/1, level, stamina }.
    public Dictionary<string, int[]> Bonuses = new Dictionary<string, int[]>(), Characters = new Dictionary<string, int[]>();
    public Dictionary<string, int> Stars = new Dictionary<string, int>();
    public List<string> Friends = new List<string>(), FacebookFriends = new List<string>();
    // Times (ms) of the opponents last given per level, to rank the next score posted there.
    public Dictionary<string, List<int>> LastOpponents = new Dictionary<string, List<int>>();
    public DateTime StaminaClock = DateTime.UtcNow;
}

public class ServerLevel
{
    public string Uuid, ClonedFrom, Name, CreatedById, Screenshot = "";
    public int Version = 1, Length, IconImage, State = 1;
    public DateTime Created, Modified;
    public List<object> TutorialImages = new List<object>();
    public Obj Items;
}

public class ServerScore
{
    public string Id, Level, PlayerId;
    public int Time, Bonus, Character;
    public byte[] Ghost;
}

public class GameServer
{
    // ApiErrorCode values (src/Api.cs) and LevelState values.
    const int OK = 0, ERROR = 1, MISSING_KEYS = 2, FORCE_DOWNLOAD = 3, INVALID_CREDENTIALS = 4, REFERRAL_CODE_ALREADY_SET = 104,
        INVALID_REFERRAL_CODE = 105, OWN_REFERRAL_CODE = 106, NO_REFERRAL_TOKENS_AVAILABLE = 107, CHARACTER_ALREADY_UNLOCKED = 108,
        GODSON_REFERRAL_CODE = 109, NOT_ENOUGH_SKILL_POINTS_AVAILABLE = 110;
    const int PUBLISHED = 0, DRAFT = 1, DELETED = 2, NEEDS_REWORK = 3;
    static readonly string[] BonusKeys = { null, "invincible", "magnet", "cape", "chili" };
    static readonly string[] BonusEnum = { "BONUS_NONE", "BONUS_INVINCIBLE", "BONUS_MAGNET", "BONUS_CAPE", "BONUS_CHILI" };
    static readonly string[] CharacterKeys = { "dundy", "dodo", "justin", "marvin" };
    static readonly string[] CharacterEnum = { "CHARACTER_DUNDY", "CHARACTER_DODO", "CHARACTER_JUSTIN", "CHARACTER_MARVIN" };
    static readonly string[] ItemArrays = { "fruits", "fruitsLines", "fruitsPatterns", "cactus", "bumpers", "birds",
        "invincibles", "chilis", "capes", "magnets", "platforms", "sands", "stegos" };
    static readonly MessagePackSerializerOptions Pack = ContractlessStandardResolver.Options;

    public readonly int Port;
    public string MinVersion, ForceDownloadMessage, ForceDownloadLink;
    public int TutorialTime, XpPerLevel, ReferralBonusCoins;
    public JObject NewPlayer;
    public Dictionary<string, int> GameParameters = new Dictionary<string, int>();
    public Dictionary<string, ServerPlayer> Players = new Dictionary<string, ServerPlayer>();
    public Dictionary<string, ServerLevel> Levels = new Dictionary<string, ServerLevel>();
    public Dictionary<string, List<string>> Lists = new Dictionary<string, List<string>>();
    public List<ServerScore> Scores = new List<ServerScore>();
    // Level uuid -> player id -> true for a like, false for a dislike.
    public Dictionary<string, Dictionary<string, bool>> Likes = new Dictionary<string, Dictionary<string, bool>>();
    // Referred player id -> referrer id.
    public Dictionary<string, string> Referrals = new Dictionary<string, string>();
    // Each request answered, as "action -> result".
    public List<string> Actions = new List<string>();
    public Dictionary<string, byte[]> Screenshots = new Dictionary<string, byte[]>();
    // Held while a request is answered.
    public readonly object Lock = new object();

    HttpListener _listener;
    Thread _thread;
    readonly Random _random = new Random();

    public string Url => "http://localhost:" + Port;

    public GameServer(int port, string seedPath = null)
    {
        Port = port;
        JObject seed = JObject.Parse(File.ReadAllText(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json")));
        MinVersion = (string)seed["min_version"];
        ForceDownloadMessage = (string)seed["force_download_message"];
        ForceDownloadLink = (string)seed["force_download_link"];
        TutorialTime = (int)seed["tutorial_time"];
        XpPerLevel = (int)seed["xp_per_level"];
        ReferralBonusCoins = (int)seed["referral_bonus_coins"];
        NewPlayer = (JObject)seed["new_player"];
        foreach (JProperty p in ((JObject)seed["game_parameters"]).Properties()) {
            GameParameters[p.Name] = (int)p.Value;
        }
        foreach (JObject p in seed["players"]) {
            ServerPlayer player = CreatePlayer((string)p["public_id"], (string)p["username"]);
            player.IsAdmin = (bool?)p["is_admin"] ?? false;
            player.Character = (int?)p["character"] ?? 0;
        }
        foreach (JProperty l in ((JObject)seed["lists"]).Properties()) {
            Lists[l.Name] = l.Value.Select(u => (string)u).ToList();
        }
        foreach (JObject l in seed["levels"]) {
            DateTime date = (DateTime)l["modified"];
            Levels[(string)l["uuid"]] = new ServerLevel {
                Uuid = (string)l["uuid"], Name = (string)l["name"], Length = (int)l["length"], IconImage = (int)l["icon_image"],
                CreatedById = (string)l["created_by"], State = PUBLISHED, Created = date, Modified = date,
                TutorialImages = (List<object>)Plain(l["tutorial_images"]), Items = ItemsMap(Plain(l["items"])),
            };
        }
        // Scores: level uuid -> player id -> time in ms.
        foreach (JProperty l in ((JObject)seed["scores"]).Properties()) {
            foreach (JProperty s in ((JObject)l.Value).Properties()) {
                Scores.Add(new ServerScore {
                    Id = NewId(), Level = l.Name, PlayerId = s.Name, Time = (int)s.Value, Character = Players[s.Name].Character,
                    Ghost = StraightGhost(Levels[l.Name].Length * 0.512f, (int)s.Value / 1000f),
                });
            }
        }
    }

    public void Start()
    {
        _listener = new HttpListener();
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        _thread = new Thread(Serve) { IsBackground = true };
        _thread.Start();
    }

    public void Stop()
    {
        _listener.Close();
        _thread.Join();
    }

    void Serve()
    {
        while (true) {
            HttpListenerContext context;
            try {
                context = _listener.GetContext();
            } catch (Exception) {
                return;
            }
            try {
                lock (Lock) {
                    Handle(context.Request, context.Response);
                }
            } catch (Exception e) {
                Console.WriteLine("Server error: " + e);
                context.Response.StatusCode = 500;
            }
            context.Response.Close();
        }
    }

    void Handle(HttpListenerRequest request, HttpListenerResponse response)
    {
        byte[] body;
        if (request.HttpMethod == "GET") {
            // Screenshots are served at the URL save_screenshot puts in level.screenshot.
            string path = request.Url.AbsolutePath;
            string uuid = path.StartsWith("/screenshots/") && path.EndsWith(".png") ? path.Substring(13, path.Length - 17) : "";
            if (!Screenshots.TryGetValue(uuid, out body)) {
                response.StatusCode = 404;
                return;
            }
            response.ContentType = "image/png";
        } else {
            MemoryStream input = new MemoryStream();
            request.InputStream.CopyTo(input);
            Obj payload;
            try {
                payload = (Obj)Plain(MessagePackSerializer.Deserialize<object>(input.ToArray(), Pack));
            } catch (Exception) {
                response.StatusCode = 400;
                return;
            }
            Obj reply = Answer(payload, request.Headers["x-api-token"], request.Headers["x-version"]);
            Actions.Add(payload.GetValueOrDefault("action") + " -> " + reply["result"]);
            Console.WriteLine(Actions[Actions.Count - 1]);
            body = MessagePackSerializer.Serialize<object>(reply, Pack);
            response.ContentType = "application/msgpack";
        }
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
    }

    class ApiError : Exception
    {
        public readonly int Code;
        public ApiError(string message, int code = ERROR) : base(message) { Code = code; }
    }

    Obj Answer(Obj payload, string token, string version)
    {
        if (!string.IsNullOrEmpty(MinVersion) && Ver(version ?? "0") < Ver(MinVersion)) {
            return Map("result", FORCE_DOWNLOAD, "data", Map("message", ForceDownloadMessage, "link", ForceDownloadLink));
        }
        ServerPlayer player = string.IsNullOrEmpty(token) ? null : Players.Values.FirstOrDefault(p => p.Token == token);
        string action = payload.GetValueOrDefault("action") as string;
        Obj data = payload.GetValueOrDefault("data") as Obj ?? new Obj();
        Obj result = new Obj();
        try {
            if (action == "get_or_create_user") {
                player = GetOrCreateUser(player, data, payload.GetValueOrDefault("system_info") as Obj, result);
            } else if (player == null && action != "ping") {
                throw new ApiError("Invalid credentials", INVALID_CREDENTIALS);
            } else {
                if (player != null) {
                    RecoverStamina(player);
                }
                Act(action, player, data, result);
            }
        } catch (ApiError e) {
            return Map("result", e.Code, "data", Map("message", e.Message));
        }
        if (player != null) {
            result["profile"] = Profile(player);
            result["levels_stats"] = LevelsStats(player);
            result["game_parameters"] = GameParameters.ToDictionary(p => p.Key, p => (object)p.Value);
            result["referral_code"] = player.ReferralCode;
        }
        return Map("result", OK, "data", result);
    }

    ServerPlayer GetOrCreateUser(ServerPlayer player, Obj data, Obj systemInfo, Obj result)
    {
        string socialId = data.GetValueOrDefault("facebook_id") as string;
        socialId = string.IsNullOrEmpty(socialId) ? null : socialId;
        string deviceId = systemInfo?.GetValueOrDefault("device_id") as string;
        // By social id, else the token's player (taking the social id if it has none), else this device's.
        ServerPlayer found = socialId == null ? null : Players.Values.FirstOrDefault(p => p.SocialId == socialId);
        if (found == null && player != null && (socialId == null || player.SocialId == null)) {
            found = player;
        }
        if (found == null && socialId == null && !string.IsNullOrEmpty(deviceId)) {
            found = Players.Values.FirstOrDefault(p => p.DeviceId == deviceId && p.SocialId == null);
        }
        result["created"] = found == null;
        player = found ?? CreatePlayer(NewId(), data.GetValueOrDefault("username") as string ?? "");
        player.SocialId = player.SocialId ?? socialId;
        player.DeviceId = deviceId ?? player.DeviceId;
        player.Token = player.Token ?? NewId() + NewId();
        result["token"] = player.Token;
        result["username"] = player.Username;
        result["public_id"] = player.PublicId;
        return player;
    }

    void Act(string action, ServerPlayer p, Obj data, Obj result)
    {
        ServerLevel level;
        string uuid;
        switch (action) {
        case "ping":
        case "notification_opened":
            break;
        case "register_pushnot_token":
            p.PushToken = Str(data, "token");
            break;
        case "launch_app":
            result["username"] = p.Username;
            result["public_id"] = p.PublicId;
            result["friends"] = FriendsList(p);
            result["referred_players"] = ReferredPlayers(p);
            break;
        case "update_friends":
            p.Friends = List(data, "friends").Select(f => f as string).ToList();
            result["friends"] = FriendsList(p);
            break;
        case "facebook_info":
            p.FacebookId = Str(data, "user_id");
            p.FacebookFriends = List(data, "friends").Select(f => f as string).ToList();
            result["friends"] = FriendsList(p);
            break;
        case "sync_levels":
            // Official levels are those in a list.
            result["now"] = Now();
            result["levels"] = Levels.Values.Where(l => IsOfficial(l) && Unix(l.Modified) >= Int(data, "timestamp")).Select(l => (object)LevelMap(l)).ToList();
            result["lists"] = Lists.Select(l => (object)Map("name", l.Key, "levels", l.Value.Cast<object>().ToList())).ToList();
            break;
        case "sync_community_levels": {
            List<ServerLevel> visible = Levels.Values.Where(l => !IsOfficial(l)
                && (l.State == PUBLISHED || l.State == DELETED || l.CreatedById == p.PublicId)).ToList();
            result["now"] = Now();
            result["levels"] = visible.Where(l => Unix(l.Modified) >= Int(data, "timestamp")).Select(l => (object)LevelMap(l)).ToList();
            result["likes"] = visible.ToDictionary(l => l.Uuid, l => (object)Votes(l.Uuid, true));
            result["dislikes"] = visible.ToDictionary(l => l.Uuid, l => (object)Votes(l.Uuid, false));
            break;
        }
        case "get_leaderboard": {
            List<ServerScore> best = BestScores(Str(data, "level_uuid"));
            int index = best.FindIndex(s => s.PlayerId == p.PublicId);
            HashSet<string> friends = new HashSet<string>(Friends(p).Select(f => f.PublicId)) { p.PublicId };
            result["top"] = best.Take(10).Select(ScoreEntry).ToList();
            // The caller's score with up to two above and two below.
            result["player"] = (index < 0 ? best.Take(0) : best.Skip(index - 2).Take(Math.Min(index, 2) + 3)).Select(ScoreEntry).ToList();
            result["friends"] = best.Where(s => friends.Contains(s.PlayerId)).Select(ScoreEntry).ToList();
            break;
        }
        case "get_score":
            result["score"] = FullScore(Scores.FirstOrDefault(s => s.Id == Str(data, "score_id")));
            break;
        case "get_best_score":
            result["score"] = FullScore(BestScores(Str(data, "level_uuid")).FirstOrDefault());
            break;
        case "get_opponents": {
            uuid = GetLevel(Str(data, "level_uuid")).Uuid;
            // Other players' bests, slowest first; the group is the next three the player has not beaten yet.
            List<ServerScore> others = BestScores(uuid).Where(s => s.PlayerId != p.PublicId).Reverse().ToList();
            ServerScore own = BestScores(uuid).FirstOrDefault(s => s.PlayerId == p.PublicId);
            int start = Bool(data, "lower_difficulty") || own == null ? 0 : others.Count(s => s.Time > own.Time);
            start = Math.Max(0, Math.Min(start, others.Count - 3));
            List<ServerScore> group = others.Skip(start).Take(3).ToList();
            p.LastOpponents[uuid] = group.Select(s => s.Time).ToList();
            result["more_groups"] = start + 3 < others.Count;
            result["opponents"] = group.Select(s => (object)Map("score_id", s.Id, "player_id", s.PlayerId,
                "player_name", Players[s.PlayerId].Username, "time", s.Time, "ghost", s.Ghost)).ToList();
            break;
        }
        case "start_level":
        case "retry_level":
            GetLevel(Str(data, "level"));
            p.Character = Enum(data, "character", CharacterEnum);
            int[] character = p.Characters[CharacterKeys[p.Character]];
            if (character[2] < Int(data, "stamina")) {
                throw new ApiError("Not enough stamina");
            }
            character[2] -= Math.Max(0, Int(data, "stamina"));
            if (action == "retry_level") {
                AddXp(p, Int(Dict(data, "rewards"), "xp_earned"));
            }
            break;
        case "post_score":
            PostScore(p, data, result);
            break;
        case "use_bonus":
        case "buy_bonus": {
            string key = BonusKeys[Enum(data, "bonus", BonusEnum)] ?? throw new ApiError("No bonus given");
            bool use = action == "use_bonus";
            int cost = use ? 0 : GameParameters["bonus_cost"];
            if (use ? p.Bonuses[key][2] <= 0 : p.Coins < cost) {
                throw new ApiError(use ? "No " + key + " left" : "Not enough coins");
            }
            p.Bonuses[key][2] += use ? -1 : 1;
            p.Coins -= cost;
            break;
        }
        case "spend_skill_points": {
            List<string> names = List(data, "bonuses").Select(b => b as string).ToList();
            if (names.Count > p.SkillPoints) {
                throw new ApiError("Not enough skill points available", NOT_ENOUGH_SKILL_POINTS_AVAILABLE);
            }
            foreach (string name in names) {
                // A bonus must be unlocked, and its level stays at most 4.
                if (!p.Bonuses.ContainsKey(name) || p.Bonuses[name][0] == 0 || p.Bonuses[name][1] + names.Count(n => n == name) > 4) {
                    throw new ApiError("Bonus " + name + " can not be upgraded");
                }
            }
            foreach (string name in names) {
                p.Bonuses[name][1]++;
                p.SkillPoints--;
            }
            break;
        }
        case "ad_viewed":
            p.Characters[CharacterKeys[Enum(data, "character", CharacterEnum)]][2] = GameParameters["stamina_max_stock"];
            break;
        case "update_username":
            p.Username = (Str(data, "username") ?? "").Trim();
            if (p.Username.Length == 0) {
                throw new ApiError("Username can not be empty");
            }
            result["username"] = p.Username;
            break;
        case "like_level":
            uuid = GetLevel(Str(data, "uuid")).Uuid;
            if (!Likes.ContainsKey(uuid)) {
                Likes[uuid] = new Dictionary<string, bool>();
            }
            Likes[uuid][p.PublicId] = Bool(data, "like");
            result["likes"] = Votes(uuid, true);
            result["dislikes"] = Votes(uuid, false);
            break;
        case "save_level":
            uuid = Str(data, "uuid") ?? throw new ApiError("Missing uuid", MISSING_KEYS);
            if (Levels.TryGetValue(uuid, out level)) {
                CheckOwner(p, level);
                if (level.State == PUBLISHED && !p.IsAdmin) {
                    throw new ApiError("Published levels can not be edited anymore");
                }
            } else {
                level = Levels[uuid] = new ServerLevel { Uuid = uuid, CreatedById = p.PublicId, State = DRAFT, Created = DateTime.UtcNow,
                    Screenshot = Screenshots.ContainsKey(uuid) ? ScreenshotUrl(uuid) : "" };
            }
            level.Name = Str(data, "name");
            level.Length = Int(data, "length");
            level.ClonedFrom = Str(data, "cloned_from");
            level.Items = ItemsMap(Get(data, "items_list"));
            level.Modified = DateTime.UtcNow;
            result["uuid"] = uuid;
            result["items"] = level.Items;
            break;
        case "save_screenshot":
            uuid = Str(data, "uuid") ?? throw new ApiError("Missing uuid", MISSING_KEYS);
            byte[] content = Get(data, "content") as byte[] ?? throw new ApiError("Missing content", MISSING_KEYS);
            if (Levels.TryGetValue(uuid, out level)) {
                CheckOwner(p, level);
                level.Screenshot = ScreenshotUrl(uuid);
                level.Modified = DateTime.UtcNow;
            }
            Screenshots[uuid] = content;
            result["screenshot"] = ScreenshotUrl(uuid);
            break;
        case "publish_level":
            level = GetLevel(Str(data, "uuid"));
            CheckOwner(p, level);
            if (level.State != DRAFT && level.State != NEEDS_REWORK) {
                throw new ApiError("Only a draft can be published");
            }
            level.State = PUBLISHED;
            level.Modified = DateTime.UtcNow;
            break;
        case "unlock_character_with_referral": {
            string name = (Str(data, "character") ?? "").ToLower();
            if (!p.Characters.ContainsKey(name)) {
                throw new ApiError("Unknown character " + name);
            }
            if (p.Characters[name][0] == 1) {
                throw new ApiError("Character already unlocked", CHARACTER_ALREADY_UNLOCKED);
            }
            if (p.ReferralTokens <= 0) {
                throw new ApiError("No referral tokens available", NO_REFERRAL_TOKENS_AVAILABLE);
            }
            p.ReferralTokens--;
            p.Characters[name][0] = 1;
            break;
        }
        case "coins_inapp":
        case "unlock_character_with_inapp":
            throw new ApiError("Purchase refused: no store can verify this receipt");
        case "set_referral_code": {
            string code = (Str(data, "referral_code") ?? "").Trim().ToUpper();
            ServerPlayer referrer = Players.Values.FirstOrDefault(q => q.ReferralCode == code);
            if (referrer == null) {
                throw new ApiError("Invalid referral code", INVALID_REFERRAL_CODE);
            }
            if (referrer == p) {
                throw new ApiError("Own referral code", OWN_REFERRAL_CODE);
            }
            if (Referrals.ContainsKey(p.PublicId)) {
                throw new ApiError("Referral code already set", REFERRAL_CODE_ALREADY_SET);
            }
            if (Referrals.GetValueOrDefault(referrer.PublicId) == p.PublicId) {
                throw new ApiError("Code of a player you referred", GODSON_REFERRAL_CODE);
            }
            Referrals[p.PublicId] = referrer.PublicId;
            p.Coins += ReferralBonusCoins;
            result["referrer"] = Map("username", referrer.Username);
            break;
        }
        case "get_referred_players":
            result["referred_players"] = ReferredPlayers(p);
            break;
        default:
            throw new ApiError("Unknown action " + action);
        }
    }

    void PostScore(ServerPlayer p, Obj data, Obj result)
    {
        ServerLevel level = GetLevel(Str(data, "level_uuid"));
        ServerScore score = new ServerScore {
            Id = NewId(), Level = level.Uuid, PlayerId = p.PublicId, Time = Int(data, "time"), Ghost = Get(data, "ghost") as byte[],
            Bonus = Enum(data, "bonus_used", BonusEnum), Character = Enum(data, "character", CharacterEnum),
        };
        ServerScore best = BestScores(level.Uuid).FirstOrDefault(s => s.PlayerId == p.PublicId);
        Scores.Add(score);
        p.Character = score.Character;
        // Ranked against the opponents last given for this level, as the game ranks the run (behind an equal time): stars = 4 - rank.
        int stars = p.Stars.GetValueOrDefault(level.Uuid);
        if (p.LastOpponents.TryGetValue(level.Uuid, out List<int> opponents) && opponents.Count > 0 && stars < 3) {
            p.Stars[level.Uuid] = Math.Max(stars, 3 - opponents.Count(t => t <= score.Time));
            // Tutorial images 5 to 8 unlock the chili, magnet, invincible and cape.
            string[] unlocks = { "chili", "magnet", "invincible", "cape" };
            foreach (int i in level.TutorialImages.Select(Convert.ToInt32).Where(i => i >= 5 && i <= 8)) {
                p.Bonuses[unlocks[i - 5]][0] = 1;
            }
        }
        List<string> onboarding = Lists.GetValueOrDefault("onboarding") ?? new List<string>();
        int done = p.OnboardingTutorialsCompleted;
        if (done < onboarding.Count && onboarding[done] == level.Uuid && score.Time < TutorialTime) {
            p.OnboardingTutorialsCompleted++;
        }
        Obj rewards = Dict(data, "rewards");
        p.Coins += Math.Max(0, Int(rewards, "coins_earned"));
        AddXp(p, Int(rewards, "xp_earned"));
        result["best"] = best == null || score.Time < best.Time;
        result["score_id"] = score.Id;
    }

    ServerPlayer CreatePlayer(string id, string username)
    {
        ServerPlayer p = new ServerPlayer { PublicId = id, Username = username, NextLevelXp = XpPerLevel,
            Coins = (int)NewPlayer["coins"], Gems = (int)NewPlayer["gems"] };
        foreach (string c in CharacterKeys) {
            p.Characters[c] = new[] { NewPlayer["characters"].Any(u => (string)u == c) ? 1 : 0, 1, (int)NewPlayer["stamina"] };
        }
        foreach (string b in BonusKeys.Skip(1)) {
            p.Bonuses[b] = new[] { 0, 1, (int)NewPlayer["bonus_stock"] };
        }
        do {
            p.ReferralCode = new string(Enumerable.Range(0, 5).Select(i => (char)('A' + _random.Next(26))).ToArray());
        } while (Players.Values.Any(q => q.ReferralCode == p.ReferralCode));
        return Players[id] = p;
    }

    void AddXp(ServerPlayer p, int xp)
    {
        p.Xp += Math.Max(0, xp);
        // Past the threshold the player levels up and counts on in the new level, as the profile display shows it.
        while (p.Xp > p.NextLevelXp) {
            p.Xp -= p.NextLevelXp;
            p.Level++;
            p.SkillPoints++;
            p.NextLevelXp = p.Level * XpPerLevel;
            if (p.Level == GameParameters["referral_level_required"] && Referrals.TryGetValue(p.PublicId, out string referrer)) {
                Players[referrer].ReferralTokens++;
            }
        }
    }

    void RecoverStamina(ServerPlayer p)
    {
        int seconds = GameParameters["stamina_recover_time"], max = GameParameters["stamina_max_stock"];
        int steps = (int)((DateTime.UtcNow - p.StaminaClock).TotalSeconds / seconds);
        p.StaminaClock = p.StaminaClock.AddSeconds(steps * seconds);
        foreach (int[] c in p.Characters.Values) {
            c[2] = Math.Max(c[2], Math.Min(max, c[2] + steps * GameParameters["stamina_recover_amount"]));
        }
    }

    Obj Profile(ServerPlayer p)
    {
        Obj profile = Map("coins", p.Coins, "gems", p.Gems, "xp", p.Xp, "level", p.Level, "next_level_xp", p.NextLevelXp,
            "skill_points_available", p.SkillPoints, "referral_tokens_available", p.ReferralTokens,
            "onboarding_tutorials_completed", p.OnboardingTutorialsCompleted, "bonus_tutorials_completed", p.BonusTutorialsCompleted,
            "is_admin", p.IsAdmin,
            "bonuses", p.Bonuses.ToDictionary(b => b.Key, b => (object)Map("unlocked", b.Value[0] == 1, "level", b.Value[1], "stock", b.Value[2])),
            "characters", p.Characters.ToDictionary(c => c.Key, c => (object)Map("unlocked", c.Value[0] == 1, "level", c.Value[1], "stamina", c.Value[2])));
        if (p.FacebookId != null) {
            profile["facebook_id"] = p.FacebookId;
        }
        if (Referrals.TryGetValue(p.PublicId, out string referrer)) {
            profile["referrer"] = Map("username", Players[referrer].Username);
        }
        return profile;
    }

    Obj LevelsStats(ServerPlayer p)
    {
        return Scores.Where(s => s.PlayerId == p.PublicId).GroupBy(s => s.Level).Select(g => g.OrderBy(s => s.Time).First())
            .ToDictionary(s => s.Level, s => (object)Map("best_id", s.Id, "best_time", s.Time, "stars", p.Stars.GetValueOrDefault(s.Level)));
    }

    Obj LevelMap(ServerLevel l)
    {
        return Map("uuid", l.Uuid, "cloned_from", l.ClonedFrom, "name", l.Name, "version", l.Version,
            "modified", l.Modified.ToString("s", CultureInfo.InvariantCulture), "created", l.Created.ToString("s", CultureInfo.InvariantCulture),
            "created_by_username", Players.GetValueOrDefault(l.CreatedById)?.Username ?? "", "created_by_id", l.CreatedById,
            "length", l.Length, "tutorial_images", l.TutorialImages, "icon_image", l.IconImage, "items", l.Items,
            "state", l.State, "screenshot", l.Screenshot);
    }

    bool IsOfficial(ServerLevel l) => Lists.Values.Any(list => list.Contains(l.Uuid));

    // Each player's best score on the level, fastest first.
    List<ServerScore> BestScores(string level) => Scores.Where(s => s.Level == level).GroupBy(s => s.PlayerId)
        .Select(g => g.OrderBy(s => s.Time).First()).OrderBy(s => s.Time).ToList();

    object ScoreEntry(ServerScore s) => Map("score_id", s.Id, "player_name", Players[s.PlayerId].Username, "time", s.Time,
        "bonus_used", s.Bonus, "character", s.Character);

    Obj FullScore(ServerScore s) => s == null ? null : Map("score_id", s.Id, "level", s.Level, "player_id", s.PlayerId,
        "player_name", Players[s.PlayerId].Username, "time", s.Time, "ghost", s.Ghost, "character", s.Character, "bonus_used", s.Bonus);

    List<ServerPlayer> Friends(ServerPlayer p)
    {
        HashSet<string> ids = new HashSet<string>(p.Friends.Concat(p.FacebookFriends).Where(f => f != null));
        return Players.Values.Where(q => q != p && (ids.Contains(q.SocialId ?? "") || ids.Contains(q.FacebookId ?? ""))).ToList();
    }

    List<object> FriendsList(ServerPlayer p) => Friends(p).Select(f => (object)Map("username", f.Username, "public_id", f.PublicId,
        "progression", Progression(f), "character", f.Character)).ToList();

    List<object> ReferredPlayers(ServerPlayer p) => Referrals.Where(r => r.Value == p.PublicId)
        .Select(r => (object)Map("username", Players[r.Key].Username, "progression", Progression(Players[r.Key]))).ToList();

    // Jungle levels cleared in a row from the first: the map position the game shows.
    int Progression(ServerPlayer p) => (Lists.GetValueOrDefault("jungle") ?? new List<string>())
        .TakeWhile(u => p.Stars.GetValueOrDefault(u) > 0).Count();

    int Votes(string uuid, bool like) => Likes.ContainsKey(uuid) ? Likes[uuid].Values.Count(v => v == like) : 0;

    ServerLevel GetLevel(string uuid) => Levels.GetValueOrDefault(uuid ?? "") ?? throw new ApiError("Unknown level " + uuid);

    void CheckOwner(ServerPlayer p, ServerLevel level)
    {
        if (level.CreatedById != p.PublicId && !p.IsAdmin) {
            throw new ApiError("Level " + level.Uuid + " belongs to another player");
        }
    }

    string ScreenshotUrl(string uuid) => Url + "/screenshots/" + uuid + ".png";

    // A ghost running straight from the start to the end flag in the given time, for seeded scores.
    static byte[] StraightGhost(float endX, float seconds)
    {
        FlatBufferBuilder builder = new FlatBufferBuilder(256);
        // A point every 0.25 s, running on past the flag as a runner slows to a stop: replay ends after the finish time.
        int count = (int)Math.Ceiling(seconds / 0.25f) + 3;
        builder.StartVector(12, count, 4);
        for (int i = count - 1; i >= 0; i--) {
            float t = (i + 1) * 0.25f;
            builder.Prep(4, 12);
            builder.PutFloat(0.15f);
            builder.PutFloat(endX * t / seconds);
            builder.PutFloat(t);
        }
        VectorOffset positions = builder.EndVector();
        builder.StartVector(8, 0, 4);
        VectorOffset animations = builder.EndVector();
        builder.StartTable(2);
        builder.AddOffset(1, animations.Value, 0);
        builder.AddOffset(0, positions.Value, 0);
        builder.Finish(builder.EndTable());
        return builder.SizedByteArray();
    }

    // The level JSON of ItemsList, every array present as LevelLoader iterates them.
    static Obj ItemsMap(object items)
    {
        Obj map = items as Obj ?? new Obj();
        foreach (string name in ItemArrays.Where(n => map.GetValueOrDefault(n) == null)) {
            map[name] = new List<object>();
        }
        return map;
    }

    // "v1.2" as 1.2.0: three numbers, missing or unreadable ones 0.
    static Version Ver(string s)
    {
        int[] n = (s.TrimStart('v') + ".0.0").Split('.').Take(3).Select(x => int.TryParse(x, out int i) ? i : 0).ToArray();
        return new Version(n[0], n[1], n[2]);
    }

    // MessagePack and JSON values as plain maps, lists, strings, numbers and bytes.
    static object Plain(object value)
    {
        switch (value) {
        case JObject o: return o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
        case JArray a: return a.Select(Plain).ToList();
        case JValue v: return v.Value;
        case IDictionary<object, object> d: return d.ToDictionary(e => e.Key.ToString(), e => Plain(e.Value));
        case object[] list: return list.Select(Plain).ToList();
        default: return value;
        }
    }

    static Obj Map(params object[] pairs)
    {
        Obj map = new Obj();
        for (int i = 0; i < pairs.Length; i += 2) {
            map[(string)pairs[i]] = pairs[i + 1];
        }
        return map;
    }

    static object Get(Obj data, string key) => data != null && data.ContainsKey(key) ? data[key] : throw new ApiError("Missing key " + key, MISSING_KEYS);
    static string Str(Obj data, string key) => Get(data, key) as string;
    static int Int(Obj data, string key) => Convert.ToInt32(Get(data, key) ?? 0);
    static bool Bool(Obj data, string key) => Convert.ToBoolean(Get(data, key) ?? false);
    static List<object> List(Obj data, string key) => Get(data, key) as List<object> ?? new List<object>();
    static Obj Dict(Obj data, string key) => Get(data, key) as Obj;

    // Enums may come as their number or their name.
    static int Enum(Obj data, string key, string[] names)
    {
        object value = Get(data, key);
        int index = value is string s ? Array.IndexOf(names, s) : Convert.ToInt32(value);
        return index >= 0 && index < names.Length ? index : throw new ApiError("Invalid " + key + " " + value);
    }

    static string NewId() => Guid.NewGuid().ToString("N");
    static int Now() => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    static int Unix(DateTime date) => (int)new DateTimeOffset(DateTime.SpecifyKind(date, DateTimeKind.Utc)).ToUnixTimeSeconds();
}

public static class Program
{
    public static void Main(string[] args)
    {
        GameServer server = new GameServer(args.Length > 0 ? int.Parse(args[0]) : 8000);
        server.Start();
        Console.WriteLine("Game server stand-in listening on " + server.Url);
        Thread.Sleep(Timeout.Infinite);
    }
}
