using System;
using System.IO;
using System.Text.Json;
using static VideoMaker.Model;

namespace VideoMaker
{
    public static class Common
    {
        /// <summary>
        /// 用户设置文件，在程序目录下
        /// </summary>
        private static readonly string config_filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json");

        public static void SaveConfig(Config config)
        {
            File.WriteAllText(config_filename, JsonSerializer.Serialize(config));
        }

        /// <summary>
        /// On the first start there is no file yet, so Config's defaults are used.
        /// </summary>
        public static Config LoadConfig()
        {
            if (!File.Exists(config_filename))
            {
                return new Config();
            }
            return JsonSerializer.Deserialize<Config>(File.ReadAllText(config_filename));
        }
    }
}
