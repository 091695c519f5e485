namespace DRAVANIX.Client.Mapper
{
    /// <summary>
    /// Sets up AutoMapper's static Mapper with the ModelToEntityMapper profile the first time
    /// Instance is read; later reads return the same object and configure nothing again.
    /// </summary>
    public sealed class AutoMapperConfiguration
    {
        private static readonly object lockObject = new object();
        private static AutoMapperConfiguration instance;

        private AutoMapperConfiguration()
        {
            AutoMapper.Mapper.Initialize(configuration => configuration.AddProfile<ModelToEntityMapper>());
        }

        public static AutoMapperConfiguration Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new AutoMapperConfiguration();
                    }
                }
                return instance;
            }
        }
    }
}
