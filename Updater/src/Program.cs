/*
 * Checks for and applies updates from a console. It reads an integer from the local "version" file
 * and compares it with the first line downloaded from the update server. When the server's number
 * is higher, it downloads a line-separated list of relative file paths and kills any running
 * CellularMeter processes. It then replaces each listed file whose path resolves inside the
 * current directory. Each failed step prints a message, waits for a key and exits, and one static
 * WebClient serves every download.
 */
using System;
using System.Linq;
using System.Net;
using System.Diagnostics;
using System.IO;

namespace Updater
{
    class Program
    {
        /// <summary>
        /// Both start at zero and are set once from parsed text. An update runs only when
        /// web_version is strictly greater: local 5 with web 6 updates, while 6 with 6 does not.
        /// </summary>
        private static int local_version = 0, web_version = 0;
        private static WebClient w_client = new WebClient();

        static void Main(string[] args)
        {
            try
            {
                // The relative path is read from the current directory, the same base
                // IsInsideAppFolder checks against, and any read or parse failure ends the
                // program.
                string local_ver = File.ReadAllText("version");
                local_version = Int32.Parse(local_ver);
            }
            catch
            {
                Console.WriteLine("Не удалось распознать текущую версию приложения! Попробуйте переустановить его.");
                Console.ReadKey();
                return;
            }

            Console.WriteLine("Проверка наличия обновлений...");

            try
            {
                byte[] web_data = w_client.DownloadData("http://updates.example/files/windows/version");
                MemoryStream ms = new MemoryStream(web_data);
                TextReader tr = new StreamReader(ms);
                // Only the first line is parsed, so anything after the number on later lines is
                // ignored.
                string ver = tr.ReadLine();
                web_version = Int32.Parse(ver);
            }
            catch
            {
                Console.WriteLine("Не удалось получить информацию о текущей версии приложения! Проверьте ваше соединение с интернетом или попробуйте позднее.");
                Console.ReadKey();
                return;
            }


            // Чекаем апдейты
            if (web_version > local_version)
            {
                // Есть апдейты!

                // Качаем список файлов
                string contents;
                try
                {
                    byte[] web_data = w_client.DownloadData("http://updates.example/files/windows/files");
                    MemoryStream ms = new MemoryStream(web_data);
                    TextReader tr = new StreamReader(ms);
                    contents = tr.ReadToEnd();
                }
                catch
                {
                    Console.WriteLine("Не удалось получить список файлов обновления! Проверьте ваше соединение с интернетом или попробуйте позднее.");
                    Console.ReadKey();
                    return;
                }

                string[] files;
                // Splitting on both CR and LF and dropping empty entries handles either
                // line-ending style, so "a.dll\r\nb.exe\r\n" gives exactly two entries.
                files = contents.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                // The process list is queried again after each kill and two-second wait, so the
                // loop ends only once no process by that name is found.
                Process proc = Process.GetProcessesByName("CellularMeter").FirstOrDefault();
                while (proc != null)
                {
                    Console.WriteLine("Обнаружен запущенный Cellular Meter. Выключаю...");
                    proc.Kill();
                    System.Threading.Thread.Sleep(2000);
                    proc = Process.GetProcessesByName("CellularMeter").FirstOrDefault();
                }

                Console.WriteLine("Начинаю обновление...");

                bool failed = false;
                foreach (string file in files)
                {
                    // Entries such as "..\x.dll" or absolute paths outside the working directory
                    // are skipped and do not mark the update as failed.
                    if (!IsInsideAppFolder(file))
                    {
                        Console.WriteLine("Пропускаю файл вне папки приложения: " + file);
                        continue;
                    }

                    Console.WriteLine("Обновляю файл " + file);
                    try
                    {
                        // Старый файл заменяется только скачанным целиком
                        w_client.DownloadFile("http://updates.example/files/windows/updates/" + file, file + ".download");
                        // The delete must come first because File.Move throws when the target
                        // exists, and it runs only after the download succeeded.
                        File.Delete(file);
                        File.Move(file + ".download", file);
                    }
                    catch (Exception ex)
                    {
                        // The loop keeps going after an error, so the remaining files are still
                        // attempted.
                        failed = true;
                        Console.WriteLine(ex.Message);
                    }
                }

                if (failed)
                {
                    // Прежняя версия остаётся, чтобы следующая проверка снова предложила обновление
                    File.WriteAllText("version", local_version.ToString());
                    Console.WriteLine("Не удалось загрузить все файлы обновления! Проверьте ваше соединение с интернетом или попробуйте позднее.");
                    Console.ReadKey();
                    return;
                }

                Console.WriteLine("Обновление завершено!");
                Console.ReadKey();

            }
            else
            {
                Console.WriteLine("Установлена актуальная версия!");
                Console.ReadKey();
            }
        }

        /// <summary>
        /// Resolves file against the current directory and returns true only if the result lies
        /// under it, ignoring case; the trailing separator keeps a sibling like "C:\app2" from
        /// matching base "C:\app", and paths GetFullPath rejects return false.
        /// </summary>
        private static bool IsInsideAppFolder(string file)
        {
            string basePath = Path.GetFullPath(Directory.GetCurrentDirectory());
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;

            string fullPath;
            try
            {
                fullPath = Path.GetFullPath(Path.Combine(basePath, file));
            }
            catch
            {
                return false;
            }

            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
