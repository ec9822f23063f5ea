# Drives SampleClient.aspx as a browser does, with run.sh serving it beside the provider stand-in.
import html
import os
import re
import signal
import subprocess
import time
from http.cookiejar import CookieJar
from urllib.parse import urlencode
from urllib.request import HTTPCookieProcessor, ProxyHandler, build_opener

import pytest

PAGE = 'http://localhost:8080/SampleClient.aspx'
SCOPES = ['RegisteredUsers', 'Groups', 'WeeklyRatePlans']
os.environ['no_proxy'] = 'localhost'


@pytest.fixture(scope='session', autouse=True)
def site():
    run = subprocess.Popen('./run.sh', cwd=os.path.dirname(__file__) + '/..', start_new_session=True)
    try:
        for _ in range(300):
            try:
                build_opener(ProxyHandler({})).open(PAGE, timeout=60)
                break
            except OSError:
                assert run.poll() is None
                time.sleep(2)
        yield
    finally:
        os.killpg(run.pid, signal.SIGTERM)
        run.wait()


class Browser:
    def __init__(self, *scopes):
        self.opener = build_opener(HTTPCookieProcessor(CookieJar()), ProxyHandler({'http': 'http://127.0.0.1:8081'}))
        self.open()
        if scopes:
            self.click('getAuthorizationButton', scopes)

    def open(self, form=None):
        self.page = self.opener.open(PAGE, form and urlencode(form).encode(), timeout=60).read().decode()

    def click(self, button, scopes=(), **boxes):
        form = dict(re.findall(r'name="(__\w+)" id="\w+" value="([^"]*)"', self.page), **boxes, **{button: ''})
        form.update(('scopeList$%d' % SCOPES.index(scope), scope) for scope in scopes)
        self.open(form)

    def text(self, label):
        return html.unescape(re.search(r'<span id="%s">(.*?)</span>' % label, self.page).group(1))


def test_page_before_authorization():
    page = Browser().page
    assert re.findall(r'type="checkbox" name="scopeList\$\d" value="(\w+)"', page) == SCOPES
    assert re.findall(r'name="(\w+)" value="[^"]*" disabled', page) == ['getUsers', 'getUserByID']


def test_authorization_shows_tokens_and_granted_scopes():
    browser = Browser('RegisteredUsers', 'WeeklyRatePlans')
    assert re.fullmatch(r'Authorization received!  \(access token expires in 3[56]\d\d(\.\d)? seconds\)', browser.text('authorizationLabel'))
    assert re.fullmatch(r'Access Token : \S{20,}', browser.text('lbToken'))
    assert re.fullmatch(r'Refresh Token : \S{20,}', browser.text('lbRefreshToken'))
    assert re.findall(r'checked="checked" value="(\w+)"', browser.page) == ['RegisteredUsers', 'WeeklyRatePlans']


def test_refresh_gives_a_working_new_access_token():
    browser = Browser()
    browser.click('btRefresh')
    assert browser.text('authorizationLabel') == ''
    browser = Browser('Groups')
    token = browser.text('lbToken')
    browser.click('btRefresh')
    assert browser.text('authorizationLabel').startswith('Authorization refreshed !  (access token expires in 3')
    browser.open()
    assert browser.text('lbToken') != token
    browser.click('getGroups')
    assert '"Groups 1"' in browser.text('lbResult')


def test_users_list_create_get_update_delete():
    browser = Browser('RegisteredUsers')
    browser.click('getUsers')
    assert '"jdoe"' in browser.text('lbResult') and '"asmith"' in browser.text('lbResult')
    browser.click('newUser')
    user = re.search(r'"Login": "testlgn\d+".*"ID": (\d+)}', browser.text('lbResult')).group(1)
    browser.click('getUserByID', tbCustomerID=user)
    assert re.search(r'"testlgn.*"ID": %s}' % user, browser.text('lbResult'))
    browser.click('updateUserByID', tbCustomerIDtoUpdate=user)
    assert '"FirstName": "New name"' in browser.text('lbResult')
    browser.click('deleteUserByID', tbCustomerIDtoDel=user)
    assert browser.text('lbResult') == 'Deleted !'
    browser.click('getUserByID', tbCustomerID=user)
    assert browser.text('lbResult') == 'Not Found'
    browser.click('getUserByID', tbCustomerID='')
    assert browser.text('lbResult') == 'Not Found'


def test_groups_and_weekly_rate_plans():
    browser = Browser('Groups', 'WeeklyRatePlans')
    browser.click('getGroups')
    assert browser.text('lbResult').count('"Groups ') == 3
    browser.click('getWRP')
    assert browser.text('lbResult').count('"WeeklyRatePlans ') == 3


def test_api_errors_are_shown():
    browser = Browser()
    browser.click('getGroups')
    assert browser.text('lbResult') == 'Unauthorized'
    browser = Browser('Groups')
    browser.click('getUsers')
    assert browser.text('lbResult') == 'Forbidden'
