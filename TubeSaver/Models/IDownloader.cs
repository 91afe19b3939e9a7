using System.Threading.Tasks;

namespace TubeSaver.Models
{
    public interface IDownloader
    {
        /// <summary>
        /// Pause and Cancel return at once; only starting and resuming are awaited.
        /// </summary>
        Task StartAsync();

        void Pause();

        Task ResumeAsync();

        void Cancel();
    }
}
