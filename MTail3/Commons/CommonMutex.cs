/*
 * Keeps a second copy of the program from running by owning a named mutex, named after the entry
 * assembly's file name unless a name is passed. Start opens or creates the mutex and tries to own
 * it, then keeps it in mutexObject until End releases and closes it. A check-only call releases it
 * at once, so it only reports whether another owner held it.
 */
using System;
using System.Reflection;
using System.Threading;

namespace MTail3.Commons
{
    /// <summary>
    /// 多重起動防止クラス
    /// </summary>
    public class CommonMutex
    {
        protected string strMutexName;
        protected Mutex mutexObject;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="mutexName"></param>
        public CommonMutex(string mutexName = null)
        {
            string filePath = Assembly.GetEntryAssembly().Location;
            strMutexName = mutexName ?? System.IO.Path.GetFileName(filePath);
        }

        /// <summary>
        /// Start
        /// </summary>
        /// <param name="bCheckOnly"></param>
        /// <returns></returns>
        public bool Start(bool bCheckOnly)
        {
            try
            {
                string mName = strMutexName;

                // いないとは思うが、NT4以下だったらGlobalとか要らないので
                // きれいに1回で作る
                OperatingSystem os = Environment.OSVersion;

                // PlatformID.Win32NT で言えば
                // 4.0=NT4.0、5.0=Win2000、5.1=XP、6.0=Vista
                // 有効にする場合は先頭に"Global\\"を付けないといけないので注意
                if (os.Platform == PlatformID.Win32NT && 
                    os.Version.Major >= 5)
                {
                    // NT5以上の場合はGlobalを先につける
                    mName = @"Global\" + strMutexName;
                }

                // Not initially owned, so creating or opening the mutex takes no ownership; only
                // the WaitOne below grants it.
                mutexObject = new System.Threading.Mutex(false, mName);

                // チェックのみのときは即返し、それ以外の時は1秒待つ
                int mSec = bCheckOnly ? 0 : 1000;

                // A check-only call tests without waiting; otherwise an owner that releases within
                // 1000 ms still lets this call succeed.
                if (!mutexObject.WaitOne(mSec, false))
                {
                    // タイムアウト or 既に起動中
                    mutexObject.Close();
                    mutexObject = null;
                    // 起動中
                    return false;
                }
                // 成功
                return true;
            }
            catch (Exception)
            {
                // This also covers an abandoned mutex, where the wait throws yet hands ownership
                // over; End releases it and the caller sees false.
                End();
                // abandoned系ははじく
                return false;
            }
            finally
            {
                // Runs after the return value is fixed, so in check-only mode even a true result
                // is released here and nothing stays held.
                if (bCheckOnly)
                {
                    End();
                }
            }
        }

        /// <summary>
        /// 終了
        /// </summary>
        public void End()
        {
            if (mutexObject != null)
            {
                try
                {
                    // ReleaseMutex throws when the calling thread does not own the mutex; that is
                    // swallowed so Close still runs.
                    mutexObject.ReleaseMutex();
                }
                catch (Exception)
                {
                }

                try
                {
                    mutexObject.Close();
                }
                catch (Exception)
                {
                }

                mutexObject = null;
            }
        }
    }
}
