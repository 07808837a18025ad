/*
 * Parses an XML response element into access and user fields, recording a problem as a message in
 * Error instead of throwing. The constructor first resets every field, then checks ErrCode and
 * ErrDescription and requires a USERINFO node. It then runs the restriction checks (TS count,
 * master flag, membership in a group with ID "1", and the ServicePlan date) before reading the
 * user-detail node. Error is left null when the error-code, USERINFO and group checks pass, even
 * if the user-detail node is missing or only partly read. ParseProfile and its helper read a
 * separate "name=value&&name=value" profile string.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using QuameLor.Core.Logging;
using Newtonsoft.Json;
using QuameLor.Core.Properties;


namespace QuameLor.Core.Login.SecuStamp
{
    /// <summary>
    /// The Obsolete attribute makes every reference to this type produce a build warning.
    /// </summary>
    [Obsolete]
    public class SecustampXMLInfoParser : SecustampInfoParser
    {
        /// <summary>
        /// Ошибки проверки доступов систему
        /// </summary>
        public String Error;
        /// <summary>
        /// Учётная запись определена
        /// </summary>
        public bool Enabled;
        /// <summary>
        /// Дата регистрации УЗ
        /// </summary>
        public DateTime RegTS;




        #region Constructors

        /// <summary>
        /// All parsing happens here; callers inspect Error and the parsed fields after construction
        /// rather than catching exceptions.
        /// </summary>
        public SecustampXMLInfoParser(XmlElement getResponseNode)
        {
            Logger.Log("Enter", Logger.Verbosity.DEFAULT);

            #region Code Contracts
            // This check sits outside the try, so a failure here goes straight to the caller
            // instead of being turned into Error.
            Util.CheckInitialized();
            #endregion
            try
            {
                //Обнулить инфомацию о доступах
                Reset();

                // With no element, Error gets the unauthorized message and every field keeps its
                // Reset default.
                if (getResponseNode == null)
                {
                    Logger.Log("Нет ответа от сервера - getResponseNode==null!", Logger.Verbosity.DEFAULT);

                    this.Error = Resources.Error_Login_Unauthorized;
                    
                    return;
                }

                // GetElementsByTagName searches all descendants, so the first ErrCode anywhere
                // below the element is the one used.
                XmlNodeList errorCodeList = getResponseNode.GetElementsByTagName("ErrCode");

                if (errorCodeList != null)
                {
                    if (errorCodeList.Count > 0)
                    {
                        String errorCode = errorCodeList[0].InnerText;

                        Logger.Log("Наден ErrCode=" + errorCode, Logger.Verbosity.DEFAULT);

                        // Only the exact text "0" passes. For example, ErrCode "5" with
                        // ErrDescription "X" gives Error "X"; ErrCode "5" with no description
                        // gives Error "5".
                        if (!errorCode.Equals("0"))
                        {
                            errorCodeList = getResponseNode.GetElementsByTagName("ErrDescription");
                            if (errorCodeList != null)
                            {
                                if (errorCodeList.Count > 0)
                                {
                                    Logger.Log("Наден ErrDescription=" + errorCodeList[0].InnerText, Logger.Verbosity.DEFAULT);

                                    this.Error = errorCodeList[0].InnerText;

                                    return;
                                }
                            }

                            this.Error = errorCode;
                            return;
                        }
                    }
                }

                // A missing USERINFO is treated as unauthorized, even when ErrCode was "0" or
                // absent.
                XmlNodeList userInfoList = getResponseNode.GetElementsByTagName("USERINFO");

                if (userInfoList == null || userInfoList.Count == 0)
                {
                    Logger.Log("Нет пользовательской информации - USERINFO == NULL!", Logger.Verbosity.DEFAULT);

                    this.Error = Resources.Error_Login_Unauthorized;
                    
                    return;
                }

                //проверка доступов
                if (IsValidRestrictions(userInfoList[0] as XmlElement))
                {
                    //парсинг информации о пользователе
                    XmlNodeList listInfoUser = getResponseNode.GetElementsByTagName(SchemaHelper.NODE_NAME_USER_INFO);

                    // A missing user-detail node is only logged: Error stays null, and the ID,
                    // names and dates keep their Reset values.
                    if (listInfoUser != null && listInfoUser.Count > 0 )
                    {
                        ParserInfoUserNode(listInfoUser[0] as XmlElement);
                    }
                    else
                    {
                        Logger.Log("Нет информации о пользователе - INFO_USER == NULL!", Logger.Verbosity.DEFAULT);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during parsing replaces Error with the generic unauthorized
                // message.
                Logger.Log("Login failed with exception:" + ex.ToString(), Logger.Verbosity.DEFAULT);

                this.Error = Resources.Error_Login_Unauthorized;
            }
            finally
            {
                // Runs on every early return as well, so each Enter log is matched by an Exit.
                Logger.Log("Exit", Logger.Verbosity.DEFAULT);
            }
        }


        /// <summary>
        /// Sets the defaults that later parsing overwrites: user ID -1, empty names, RegTS
        /// DateTime.MinValue, license end DateTime.MaxValue, TS count 0, not master, not enabled.
        /// </summary>
        private void Reset()
        {
            this.Error = null;
            mIDUser = -1L;
            mFirstName = mLastName = mAddress = "";
            Enabled = false;
            RegTS = DateTime.MinValue;
            SignerLicenseValidUntil = DateTime.MaxValue;
            mTSCount = 0;
            mIsMaster = false;
        }

        #endregion Constructors


        #region DocSignHelper Methods

        /// <summary>
        /// Проверить доступы пользователя
        /// 1. Была ли ошибка в запросе
        /// 2. Определён ли пользователь в группе пользователей (по умолчанию группа пользователей равна DocSign)
        /// 3. Выяснить сколько TS приобрёл клиент
        /// </summary>
        /// <param name="rootUserInfo"></param>
        /// <returns></returns>
        private bool IsValidRestrictions(XmlElement rootUserInfo)
        {
            // res becomes true only when a group whose first ID is "1" is found; every other path
            // returns false.
            bool res = false;

            try
            {
                //Выяснить сколько TS приобрёл клиент
                XmlNodeList nodes = null;

                // When the text is not a number, Int32.TryParse still writes 0, so "abc" leaves
                // the TS count at 0.
                nodes = rootUserInfo.GetElementsByTagName("TSCount");
                if (nodes != null)
                {
                    if (nodes.Count > 0)
                    {
                        Int32.TryParse(nodes[0].InnerText, out mTSCount);
                    }
                }

                nodes = rootUserInfo.GetElementsByTagName("IsMaster");
                if (nodes != null)
                {
                    if (nodes.Count > 0)
                    {
                        // Boolean.TryParse accepts "true" or "false" in any letter case; other
                        // text stores false.
                        Boolean.TryParse(nodes[0].InnerText, out mIsMaster);
                    }
                }


                #region Определён ли пользователь в группе пользователей
                // No Group element at all means access is denied.
                XmlNodeList groups = rootUserInfo.GetElementsByTagName("Group");
                if (groups == null || groups.Count == 0)
                {
                    Logger.Log("Нет группы пользователя - Group == NULL или Group2Listener == NULL ИЛИ GroupList == NULL!", Logger.Verbosity.DEFAULT);

                    this.Error = Resources.Error_Login_Denied;
                    return false;
                }


                //Определён ли пользователь в группе пользователей или нет
                //по умолчанию группа пользователей равна DocSign
                XmlElement lookingForGroup = null;

                // Groups are checked in document order, and only the first ID element inside each
                // group is compared.
                foreach (XmlElement group in groups)
                {
                    nodes = group.GetElementsByTagName("ID");
                    if (nodes != null)
                    {
                        if (nodes.Count != 0)
                        {
                            // The match is on the exact text, so "1" succeeds but " 1" or "01"
                            // does not.
                            if (((nodes[0] as XmlElement).InnerText).Equals("1"))
                            {
                                res = true;

                                //Пример:
                                //<ServicePlan IsExpiring="false">17009-HC-000003</ServicePlan>
                                nodes = group.GetElementsByTagName("ServicePlan");
                                if (nodes != null)
                                {
                                    if (nodes.Count != 0)
                                    {
                                        // Only the first ServicePlan inside the matching group is
                                        // read.
                                        lookingForGroup = (XmlElement)nodes[0];
                                        //Проперт InnerText указывает срок окончания лицензии
                                        if (!String.IsNullOrEmpty(lookingForGroup.InnerText))
                                        {
                                            // If the text is not a date, TryParse still writes
                                            // DateTime.MinValue into SignerLicenseValidUntil,
                                            // replacing the MaxValue set by Reset. Empty text is
                                            // skipped and keeps MaxValue.
                                            if (DateTime.TryParse(lookingForGroup.InnerText, out SignerLicenseValidUntil))
                                            {
                                                // The logged value is converted with ToLocalTime.
                                                Logger.Log("SignerLicenseValidUntil = " + SignerLicenseValidUntil.ToLocalTime(), Logger.Verbosity.DEFAULT);
                                            }
                                        }
                                    }
                                }
                                // The first group with ID "1" ends the search; later groups are
                                // never looked at.
                                break;

                            }
                        }

                    }
                }

                // Groups existed but none had ID "1", so access is denied.
                if (!res)
                {
                    Logger.Log("Пользователь не определён в группе - resultGroup == false!", Logger.Verbosity.DEFAULT);

                    this.Error = Resources.Error_Login_Denied;
                    return false;
                }

                #endregion
            }
            catch (Exception ex)
            {
                Logger.Log("Login failed with exception:" + ex.ToString(), Logger.Verbosity.DEFAULT);

                // Here Error holds the raw exception message, and res is returned as it stood when
                // the exception was thrown.
                this.Error = ex.Message;
            }

            // A true result means a group with ID "1" was found.
            return res;
        }

        /// <summary>
        /// Сформировать объект - информацию о пользователе
        /// для обертки в bind параметр для вызова JavaScript функции OnLogin
        /// </summary>
        /// <param name="cInfoUser"></param>
        private void ParserInfoUserNode(XmlElement cInfoUser)
        {
            // The caller passes the result of an "as XmlElement" cast, which can be null.
            if (cInfoUser == null)
            {
                return;
            }
            try
            {
                XmlNodeList nodes = null;

                nodes = cInfoUser.GetElementsByTagName("ID");
                if (nodes != null)
                {
                    if (nodes.Count > 0)
                    {
                        // If the text is not a number, TryParse writes 0, replacing the -1 from
                        // Reset.
                        Int64.TryParse(nodes[0].InnerText, out mIDUser);
                    }
                }



                nodes = cInfoUser.GetElementsByTagName("FirstName");
                if (nodes != null)
                {
                    if (nodes.Count > 0)
                    {
                        mFirstName = nodes[0].InnerText;
                    }
                }

                nodes = cInfoUser.GetElementsByTagName("LastName");
                if (nodes != null)
                {
                    if (nodes.Count > 0)
                    {
                        mLastName = nodes[0].InnerText;
                    }
                }

                nodes = cInfoUser.GetElementsByTagName("Address");
                if (nodes != null)
                {
                    if (nodes.Count > 0)
                    {
                        mAddress = nodes[0].InnerText;
                    }
                }


                nodes = cInfoUser.GetElementsByTagName("IsEnabled");
                // Enabled is true only for the exact lowercase text "true"; "True" or a missing
                // node gives false.
                Enabled = nodes != null && nodes.Count > 0 && (nodes[0].InnerText).Equals("true");

                nodes = cInfoUser.GetElementsByTagName("RegTS");
                if (nodes != null)
                {
                    if (nodes.Count > 0)
                    {
                        // A date that cannot be parsed writes DateTime.MinValue, the same value
                        // Reset uses.
                        DateTime.TryParse(nodes[0].InnerText, out RegTS);
                    }
                }





            }
            catch (Exception ex)
            {
                // The exception is only logged; fields already read stay set and Error is not
                // changed.
                Logger.Log("Login failed with exception:" + ex.ToString(), Logger.Verbosity.DEFAULT);
            }

        }


        /// <summary>
        /// First name, last name and TS count are written to Common.UserData, while only Roles is
        /// set on the passed user. Both guards return without changing anything.
        /// </summary>
        private void ParseProfile(String strProfile, ref CurrentUserData user)
        {
            #region Simple argument and state checks

            if ( String.IsNullOrEmpty(strProfile) )
            {
                Logger.Log("Login failed. Profile string is blank.", Logger.Verbosity.DEFAULT);
                return;
            }

            if (user == null)
            {
                Logger.Log("Login failed. User data is not initialized.", Logger.Verbosity.DEFAULT);
                return;
            }

            #endregion Simple argument and state checks

            try
            {
                // value of configured attribute - user nickname
                List<String> attrValues = null;
                attrValues = GetPropertyValuesFromProfileString(strProfile, "first_name");
                Common.UserData.FirstName = ((attrValues.Count == 0) ? "" : attrValues[0]);

                attrValues = GetPropertyValuesFromProfileString(strProfile, "last_name");
                Common.UserData.LastName = ((attrValues.Count == 0) ? "" : attrValues[0]);


                attrValues = GetPropertyValuesFromProfileString(strProfile, "ts_count");
                // An absent ts_count stores -999999. Non-numeric text makes Int32.Parse throw,
                // which skips the Roles assignment below and ends at the catch.
                Common.UserData.TSCount = attrValues.Count == 0 ? -999999 : Int32.Parse(attrValues[0]);

                attrValues = GetPropertyValuesFromProfileString(strProfile, "groups");
                // Roles receives every groups value in order; it is an empty list when there are
                // none.
                user.Roles = attrValues;
            }
            catch (Exception ex)
            {
                Logger.Log("@EVRIRIX.LTDService.USER.Web" + ex.ToString(), Logger.Verbosity.DEFAULT);
            }
        }


        /// <summary>
        /// Вернуть все аттрибуты $attribName
        /// </summary>
        /// <param name="userProfile"></param>
        /// <param name="attribName"></param>
        /// <returns></returns>
        private List<String> GetPropertyValuesFromProfileString(String userProfile, String attribName)
        {
            // The result is never null, so callers can check Count directly.
            List<String> attribValues = new List<String>();

            if (String.IsNullOrEmpty(userProfile) || String.IsNullOrEmpty(attribName))
            {
                return attribValues;
            }

            // For example, "first_name=A&&groups=g1&&&&groups=g2" splits into three pieces,
            // because the empty piece between the doubled separators is dropped.
            String[] allAttrib = userProfile.Split(new String[]{ "&&"}, StringSplitOptions.RemoveEmptyEntries);

            if (allAttrib == null)
                return attribValues;

            for (int i = 0; i < allAttrib.Length; i++)
            {
                // Including "=" in the prefix means "groups" does not match "groupsX=1". The value
                // is everything after the first '=', so "groups=a=b" yields "a=b".
                if (allAttrib[i].StartsWith(attribName + "="))
                    attribValues.Add(allAttrib[i].Substring(  allAttrib[i].IndexOf('=') + 1 ));
            }

            return attribValues;
        }

        #endregion DocSignHelper Methods



    }
}
