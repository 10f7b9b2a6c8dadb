/*
 * Runs the interactive install: it settles the service account, decides whether credentials are
 * needed, prompts for a missing user name and password, and hands the parameters to
 * ServiceSelfInstaller. The parameters are changed in place through ref, so what is chosen here is
 * what the installer receives. Every prompt shares one cancel rule: "c" or end of input throws
 * OperationCanceledException, which passes unchanged to the caller. Any other exception is printed
 * with the service location and rethrown. AutoAccept skips the yes/no questions, but values that
 * are still missing are still asked for.
 */
using Service.installer.Params;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;

namespace Service.installer.Actions
{
    static class InstallAction
    {
        internal static void Install(ref InstallerParams @params)
        {
            try
            {
                // An account given with account= is used as is; otherwise a single allowed account
                // is taken, and only with several is the user asked.
                @params.ServiceAccount = GetUserAccount(ref @params);

                // Only the User account can need credentials; answering "n" to RequirePassword's
                // question takes the no-password path even for User.
                if (RequirePassword(ref @params))
                    InstallWithPassword(ref @params);
                else
                    InstallWithoutPassword(ref @params);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown before the general handler so it is not printed as an
                // install error.
                throw;
            }
            catch (Exception e)
            {
                // Other errors are printed and rethrown, so Installer still sees the failure and
                // reports FAILED.
                Console.WriteLine($"Error installing service at {@params.ServiceLocation} : {e.Message}");
                throw;
            }
        }

        private static void InstallWithoutPassword(ref InstallerParams @params)
        {
            ServiceSelfInstaller.InstallService(@params);
        }

        private static ServiceAccount? GetUserAccount(ref InstallerParams @params)
        {
            if (@params.ServiceAccount != null)
            {
                return @params.ServiceAccount;
            }

            if(@params.AllowedServiceAccounts.Count == 1)
            {
                return @params.AllowedServiceAccounts[0];
            }

            // With LocalService, NetworkService, LocalSystem and User allowed, the letters shown
            // are a, b, d and e, and typing "d" selects LocalSystem.
            var (message, options) = GetAvailableUsers(@params.AllowedServiceAccounts);
            while (true)
            {
                Console.WriteLine("Select a user... c to cancel");
                Console.WriteLine(message);

                // GetUserValue throws on "c" or end of input, which leaves this loop by cancelling
                // the whole install.
                var userInput = GetUserValue();

                if (string.IsNullOrEmpty(userInput))
                {
                    Console.WriteLine("selection can not be empty");
                    continue;
                }

                // The letter "c" never gets here, because GetUserValue turns it into a cancel, so
                // the options skip it.
                var index = options.IndexOf(userInput.ToLower());

                // Input is lowered before the lookup, so "D" also selects; anything that is not
                // one listed letter, such as "dd", gives -1 and the list is shown again.
                if (index == -1)
				{
                    Console.WriteLine("not a valid selection");
                    continue;
				}

                // Letters are listed in the order of the accounts.
                var userAccount = @params.AllowedServiceAccounts[index];

                if (@params.AutoAccept)
				{
                    return userAccount;
				}

                // "n", or any text other than "y", shows the account list again.
                if (AreYouSure())
                {
                    return userAccount;
                }
            }
        }

        /// <summary>
        /// Builds the prompt text and the letter list in one pass; the lambda changes the captured
        /// index, and this holds because Aggregate enumerates the Select once, in order.
        /// </summary>
        private static (string,List<string>) GetAvailableUsers(List<ServiceAccount> allowedAccounts)
        {
            // 97 is the char code of 'a', so options are labelled a, b, d, ... ("c" cancels).
            int index = 97;
            var options = new List<string>();
            var result = allowedAccounts.Select(a =>
            {
                // After the skip, letters and positions still line up: the third account gets "d",
                // and "d" sits at position 2 in options, matching that account's index.
                if (index == 'c')
                    index++;
                options.Add(((char)index).ToString());
                var userSelect = $"to select {a.ToString()} press : {(char)index}";
                index++;
                return userSelect;
            }).Aggregate((current, next) => current + Environment.NewLine + next);

            return (result, options);
        }

        private static void InstallWithPassword(ref InstallerParams @params)
        {
            // Values already given with usr= or pwd= are kept; only empty ones are asked for.
            if (string.IsNullOrEmpty(@params.UserName))
            {
                @params.UserName = GetUsernameFromUser(@params.AutoAccept);
            }

            if (string.IsNullOrEmpty(@params.Password))
            {
                @params.Password = GetPasswordFromUser(@params.AutoAccept);
            }

            // A name without a domain part gets the ".\" local-machine prefix, so "svc" becomes
            // ".\svc", while "DOMAIN\svc" is left unchanged.
            if (!@params.UserName.Contains(@"\"))
            {
                @params.UserName = @".\" + @params.UserName;
            }

            ServiceSelfInstaller.InstallService(@params);
        }

        private static bool RequirePassword(ref InstallerParams @params)
        {
            // Any account other than User, including null, needs no credentials.
            if (@params.ServiceAccount != ServiceAccount.User)
            {
                Console.WriteLine("No Credentials needed...");
                return false;
            }

            // Provided credentials or AutoAccept answer yes without asking.
            if (@params.CredentialsProvided)
            {
                Console.WriteLine("Credentials already provided...");
                return true;
            }

            if (@params.AutoAccept)
            {
                return true;
            }

            Console.WriteLine("Credentials are needed do you want to continue 'y'/'n' 'c' to cancel");

            return CheckYesNoCancel();
        }

        private static string GetUsernameFromUser(bool accept)
        {
            string result = "";
            while (true)
            {
                Console.WriteLine("Enter username... c to cancel");

                result = GetUserValue();
                if (string.IsNullOrEmpty(result))
                {
                    Console.WriteLine("username can not be empty");
                    continue;
                }

                // With AutoAccept the first non-empty name is taken; otherwise "n" at the
                // confirmation asks for the name again.
                if (accept)
                {
                    return result;
                }

                if (AreYouSure())
                {
                    break;
                }
            }

            return result;
        }

        private static string GetPasswordFromUser(bool accept)
        {
            string result = "";
            string confirmation = "";
            while (true)
            {
                Console.WriteLine("Enter password... c to cancel");

                // Both entries go through GetPasswordValue, so typing just "c" in either case at
                // either prompt cancels rather than being used as a password.
                result = GetPasswordValue();

                Console.WriteLine("Confirm password... c to cancel");

                confirmation = GetPasswordValue();

                // Two empty entries are refused like two that differ.
                if (result != confirmation || string.IsNullOrEmpty(result))
                {
                    if (string.IsNullOrEmpty(result))
                    {
                        Console.WriteLine("Passwords can not be empty");
                    }
                    else
                    {
                        Console.WriteLine("Passwords did not match try again");
                    }
                }
                else
                {
                    if (accept)
                    {
                        return result;
                    }

                    if (AreYouSure())
                    {
                        break;
                    }
                }
            }

            return result;
        }

        private static string GetUserValue()
        {
            Console.Write("\t");
            string result = Console.ReadLine();
            // Typing "c" in any case, or the end of input, cancels the whole install through
            // OperationCanceledException.
            if (result == null || result.ToLower() == "c")
            {
                throw new OperationCanceledException("Installing service was canceled by user");
            }

            return result;
        }

        private static string GetPasswordValue()
        {
            Console.Write("\t");
            // ReadPassword gives null only for redirected input that has run out, and that cancels
            // here just like "c".
            string result = ReadPassword();
            if (result == null || result.ToLower() == "c")
            {
                throw new OperationCanceledException("Installing service was canceled by user");
            }

            return result;
        }

        private static bool AreYouSure()
        {
            Console.WriteLine("");
            Console.WriteLine("Are you sure?  press 'y'/'n' press 'c' to cancel");

            return CheckYesNoCancel();
        }

        /// <summary>
        /// Compares case-insensitively, so "Y" accepts; other text such as "yes" counts as no
        /// instead of asking again.
        /// </summary>
        private static bool CheckYesNoCancel()
        {
            Console.Write("\t");
            string result = Console.ReadLine();

            if (result == null)
            {
                throw new OperationCanceledException("Installing service was canceled by user");
            }
            if (result.ToLower() == "y")
            {
                return true;
            }
            if (result.ToLower() == "n")
            {
                return false;
            }
            if (result.ToLower() == "c")
            {
                throw new OperationCanceledException("Installing service was canceled by user");
            }

            return false;
        }

        private static string ReadPassword()
        {
            string password = "";

            // Keys can only be read from a console; piped input gives whole lines (null at its end).
            if (Console.IsInputRedirected)
                return Console.ReadLine();

            while (true)
            {
                // Passing true keeps the key from being echoed, so only the asterisk shows.
                var keyInfo = Console.ReadKey(true);

                // Any other key, including Tab or Escape, is appended as its KeyChar and shown as
                // an asterisk.
                if (!(keyInfo.Key == ConsoleKey.Backspace || keyInfo.Key == ConsoleKey.Enter))
                {
                    password += keyInfo.KeyChar.ToString();
                    Console.Write("*");
                }
                else
                {
                    // Backspace on an empty password does nothing; "\b \b" steps back, blanks the
                    // asterisk and steps back again.
                    if (keyInfo.Key == ConsoleKey.Backspace && password.Length > 0)
                    {
                        password = password.Substring(0, password.Length - 1);
                        // Remove Last Character
                        Console.Write("\b \b");
                    }
                    else if (keyInfo.Key == ConsoleKey.Enter)
                    {
                        break;
                    }
                }
            }

            // Ends the line of asterisks, since the Enter key was not echoed.
            Console.WriteLine("");
            return password;
        }
    }
}
