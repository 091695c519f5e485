namespace DRAVANIX.Client.Services.Entities
{
    /// <summary>
    /// IP To Country
    /// Only used for myQNAPcloud account.
    /// </summary>
    public class myQNAPcloudIPToCountryResponseResultEntity
    {
        /// <summary>
        /// Gets or sets the utc_offset.
        /// </summary>
        /// <value>
        /// The utc_offset.
        /// </value>
        public string utc_offset { get; set; }

        /// <summary>
        /// Gets or sets the region_code.
        /// </summary>
        /// <value>
        /// The region_code.
        /// </value>
        public string region_code { get; set; }

        /// <summary>
        /// Gets or sets the area_code.
        /// </summary>
        /// <value>
        /// The area_code.
        /// </value>
        public string area_code { get; set; }

        /// <summary>
        /// Gets or sets the metro_code.
        /// </summary>
        /// <value>
        /// The metro_code.
        /// </value>
        public string metro_code { get; set; }

        /// <summary>
        /// Gets or sets the public_ip.
        /// </summary>
        /// <value>
        /// The public_ip.
        /// </value>
        public string public_ip { get; set; }

        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        /// <value>
        /// The latitude.
        /// </value>
        public double latitude { get; set; }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        /// <value>
        /// The longitude.
        /// </value>
        public double longitude { get; set; }

        /// <summary>
        /// Gets or sets the postal_code.
        /// </summary>
        /// <value>
        /// The postal_code.
        /// </value>
        public string postal_code { get; set; }

        /// <summary>
        /// Gets or sets the country_code.
        /// </summary>
        /// <value>
        /// The country_code.
        /// </value>
        public string country_code { get; set; }

        /// <summary>
        /// Gets or sets the continent.
        /// </summary>
        /// <value>
        /// The continent.
        /// </value>
        public string continent { get; set; }

        /// <summary>
        /// Gets or sets the city.
        /// </summary>
        /// <value>
        /// The city.
        /// </value>
        public string city { get; set; }

        /// <summary>
        /// Gets or sets the time_zone.
        /// </summary>
        /// <value>
        /// The time_zone.
        /// </value>
        public string time_zone { get; set; }

        /// <summary>
        /// Gets or sets the dma_code.
        /// </summary>
        /// <value>
        /// The dma_code.
        /// </value>
        public string dma_code { get; set; }

        /// <summary>
        /// Gets or sets the country_code3.
        /// </summary>
        /// <value>
        /// The country_code3.
        /// </value>
        public string country_code3 { get; set; }

        /// <summary>
        /// Gets or sets the name of the country.
        /// </summary>
        /// <value>
        /// The name of the country.
        /// </value>
        public string country_name { get; set; }
    }

    /// <summary>
    /// IP To Country Response Entity
    /// Only used for myQNAPcloud account.
    /// </summary>
    public class myQNAPcloudIPToCountryResponseEntity
    {
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string message { get; set; }

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>
        /// The code.
        /// </value>
        public string code { get; set; }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public myQNAPcloudIPToCountryResponseResultEntity result { get; set; }
    }

    /// <summary>
    /// myQNAPcloud token entry for oAuth authorization.
    /// </summary>
    public class myQNAPcloudAuthTokenEntry
    {
        /// <summary>
        /// Gets or sets the access token.
        /// </summary>
        /// <value>
        /// The access token.
        /// </value>
        public string access_token { get; set; }

        /// <summary>
        /// Gets or sets the refresh token.
        /// </summary>
        /// <value>
        /// The refresh token.
        /// </value>
        public string refresh_token { get; set; }

        /// <summary>
        /// Gets or sets the redirect URI.
        /// </summary>
        /// <value>
        /// The redirect URI.
        /// </value>
        public string redirect_uri { get; set; }

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>
        /// The code.
        /// </value>
        public string code { get; set; }
    }

    /// <summary>
    /// Response Entity of IP To Country
    /// Used for non-myQNAPcloud account.
    /// </summary>
    public class IPToCountryResponseEntity
    {
        /// <summary>
        /// Gets or sets the ip.
        /// </summary>
        /// <value>
        /// The ip.
        /// </value>
        public string ip { get; set; }

        /// <summary>
        /// Gets or sets the country_code.
        /// </summary>
        /// <value>
        /// The country_code.
        /// </value>
        public string country_code { get; set; }

        /// <summary>
        /// Gets or sets the name of the country.
        /// </summary>
        /// <value>
        /// The name of the country.
        /// </value>
        public string country_name { get; set; }

        /// <summary>
        /// Gets or sets the region_code.
        /// </summary>
        /// <value>
        /// The region_code.
        /// </value>
        public string region_code { get; set; }

        /// <summary>
        /// Gets or sets the name of the region.
        /// </summary>
        /// <value>
        /// The name of the region.
        /// </value>
        public string region_name { get; set; }

        /// <summary>
        /// Gets or sets the city.
        /// </summary>
        /// <value>
        /// The city.
        /// </value>
        public string city { get; set; }

        /// <summary>
        /// Gets or sets the zip_code.
        /// </summary>
        /// <value>
        /// The zip_code.
        /// </value>
        public string zip_code { get; set; }

        /// <summary>
        /// Gets or sets the time_zone.
        /// </summary>
        /// <value>
        /// The time_zone.
        /// </value>
        public string time_zone { get; set; }

        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        /// <value>
        /// The latitude.
        /// </value>
        public double latitude { get; set; }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        /// <value>
        /// The longitude.
        /// </value>
        public double longitude { get; set; }

        /// <summary>
        /// Gets or sets the metro_code.
        /// </summary>
        /// <value>
        /// The metro_code.
        /// </value>
        public double metro_code { get; set; }
    }
}
