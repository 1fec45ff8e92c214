-- Configuration for Debian's prosody, the real XMPP server that the client's conversations run
-- over in place of the school's. Plain authentication is allowed, on this machine only.
modules_enabled = { "roster"; "saslauth"; "disco"; "ping"; "posix"; }
allow_unencrypted_plain_auth = true
c2s_require_encryption = false
authentication = "internal_plain"
interfaces = { "127.0.0.1" }
daemonize = false
pidfile = "/tmp/prosody-meldevel/prosody.pid"
data_path = "/tmp/prosody-meldevel"
certificates = "/tmp/prosody-meldevel"
log = { info = "*console" }

VirtualHost "localhost"
