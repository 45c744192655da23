using static GameData;
using static GameData.Vehicles;

/// <summary>
/// A country code and name that are set only by the constructor and cannot change afterward.
/// </summary>
public class Country {
    private string code;
    private string name;

    /// <summary>
    /// Construct a new Country object with the specified code and name.  
    /// </summary>
    public Country(string code, string name) {
        this.code = code;
        this.name = name;
    }

    /// <summary>
    /// Get the code for this country.
    /// </summary>
    public string getCode() {
        return code;
    }

    /// <summary>
    /// Get the name of this country.
    /// </summary>
    public string getName() {
        return name;
    }
}
