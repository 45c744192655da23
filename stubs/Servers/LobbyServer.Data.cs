// Stand-in for the lobby server's database: its data file (accounts.json) holds the daily-reward amounts, the share
// bonus and the accounts that exist before the first start (other players, one of them staff), each with a unit.
using System;
using System.IO;
using System.Text.Json;
using MongoDB.Bson;
using Tanktastic;
using static GameData.Vehicles;

namespace Servers
{
	public partial class LobbyServer
	{
		// The data file's form: field names as in the file.
		class Data
		{
			public int[] dailyRewards;
			public int shareBonus;
			public Seed[] accounts;
		}

		class Seed
		{
			public string username, email, password, country, staff, unit;
			public uint experience, silver, gold, dailyrating, weeklyrating, monthlyrating;
			public byte rank;
		}

		partial void LoadData()
		{
			Data data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "accounts.json")), new JsonSerializerOptions { IncludeFields = true });
			dailyRewards = data.dailyRewards;
			shareBonus = data.shareBonus;
			foreach (Seed seed in data.accounts) {
				Profile profile = new Profile(seed.username, seed.email);
				profile.Id = ObjectId.GenerateNewId();
				profile.Authenticators.Add(new Profile.Authenticator(Profile.Authenticator.Kind.Password, seed.username, seed.password));
				profile.country = seed.country;
				profile.experience = seed.experience;
				profile.rank = seed.rank;
				profile.silver = seed.silver;
				profile.gold = seed.gold;
				profile.dailyrating = seed.dailyrating;
				profile.weeklyrating = seed.weeklyrating;
				profile.monthlyrating = seed.monthlyrating;
				AddUnit(profile, (Species)Enum.Parse(typeof(Species), seed.unit));
				accounts.Add(profile);
				if (seed.staff != null)
					admins.Add(new Administrator(profile.Id, (Administrator.Type)Enum.Parse(typeof(Administrator.Type), seed.staff)));
			}
		}
	}
}
